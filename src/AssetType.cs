/// <summary>
/// Identifies the kind of content an asset entry holds.
/// </summary>
public enum AssetType{
	TEXT,
	IMAGE,
	VIDEO,
	ITEM_BUNDLE,
	LEVEL_BUNDLE,
	TEXTURE_ATLAS,
	TEXTURE_ATLAS_TEXTURE
}
