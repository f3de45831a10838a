/*
 * Serializable user record that goes back and forth as JSON, with a copy constructor, together
 * with server entries and a server list that includes a version and a delay.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UserData{
    public string prefix;
    public int id;
    public string google_id;
    public string device_id;
    public string name;
    public string email;
    public string avatar_url;
    public int points;
    public int last_time;
    public int last_buy;
    public int play_points;
    public string refcode;
    public string color;
    public long assetid;
    public ulong steamid;
    public string token;
    public string code;
    public string bltcode;
    public double multipler;
    public int bombs;
    public int click;
    public string trade_url;
    /// <summary>
    /// Declaring the copy constructor removes the implicit parameterless one, so this empty one
    /// keeps new UserData() available.
    /// </summary>
    public UserData(){
    }
    /// <summary>
    /// Copies each of the 22 fields by assignment, so a caller can change the copy's prefix, points
    /// or multipler without touching the original.
    /// </summary>
    public UserData(UserData other){
        prefix = other.prefix;
        id = other.id;
        google_id = other.google_id;
        device_id = other.device_id;
        name = other.name;
        email = other.email;
        avatar_url = other.avatar_url;
        points = other.points;
        last_time = other.last_time;
        last_buy = other.last_buy;
        refcode = other.refcode;
        color = other.color;
        assetid = other.assetid;
        steamid = other.steamid;
        token = other.token;
        code = other.code;
        bltcode = other.bltcode;
        multipler = other.multipler;
        bombs = other.bombs;
        click = other.click;
        play_points = other.play_points;
        trade_url = other.trade_url;
    }
}
[Serializable]
public class ServerData{
    public string prefix;
    public string type;
    public string ip;
    public string name;
    public ServerData(string name, string type, string ip){
        this.name = name;
        this.type = type;
        this.ip = ip;
    }
}
[Serializable]
public class ServerList{
    public List<ServerData> servers;
    public string version;
    public int delay;
}
