/*
 * Small serializable payloads for codes, Steam identity and trade link, and referral data, to be
 * converted to and from JSON.
 */
using System;

[Serializable]
public class Code{
    public string prefix;
    public string code;
}
[Serializable]
public class SteamInfo{
    public ulong SteamID;
    public string token;
}
[Serializable]
public class SteamTradelink{
    public string trade_url;
}
[Serializable]
public class Reflink{
    public string prefix;
    public string refcode;
    public int points;
    public string google_id;
    public string device_id;
    public int users;
}
