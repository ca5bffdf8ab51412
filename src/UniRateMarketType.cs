/*
 * App stores that a rating prompt can send users to.
 */
using UnityEngine;

public enum UniRateMarketType {GooglePlay, AmazonAppstore}
