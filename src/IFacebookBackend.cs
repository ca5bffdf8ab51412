/*
 * Contract for a social-network backend: setup, login, user and friend queries, sharing, invites
 * and a per-frame update.
 */
using System.Collections.Generic;
using LitJson;

public interface IFacebookBackend
{
	void InitBackend();
	/// <summary>
	/// Setup arguments arrive as JSON data.
	/// </summary>
	void InitFacebook(JsonData initArgs);
	/// <summary>
	/// Login takes the extra permissions to request and signals completion through the callback.
	/// </summary>
	void Login(string[] extPerms, System.Action callback);
	void Logout();

	bool _pIsLoggedIn{get;}
	string _pAccessToken{get;}

	/// <summary>
	/// User and friend results come back as JSON through callbacks, not as return values.
	/// </summary>
	void GetUserInfo(System.Action<JsonData> callback);

	void GetFriends(System.Action<JsonData> callback);
    /// <summary>
    /// Share, ShareAction and Invite report success or failure through a bool callback.
    /// </summary>
    void Share(string name, string caption, string summary, string url, string image, System.Action<bool> callback);

	void ShareAction(string action, Dictionary<string,string> actionProperties, System.Action<bool> callback);
	void Invite(string title, string message, System.Action<bool> callback);

    string OverrideProfilePicUrl(string facebookId, string type, bool isRedirect);
    /// <summary>
    /// OnUpdate receives the frame's elapsed time.
    /// </summary>
    void OnUpdate(float dt);
}
