/*
 * Serializable round and bet-confirmation payloads; CrashScript reads hash, crash, seconds and
 * max_seconds from Round, and points and multipler from Confirm.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Round{
    public string prefix;
    public int points;
    public int players;
    public string hash;
    public string winner_name;
    public string winner_device_id;
    public double ticket;
    public List<Avatar> avatars;
    public string win_color;
    public int win_number;
    public int points_red;
    public int points_black;
    public int points_green;
    /// <summary>
    /// CrashScript casts this to float for the curve end but compares the double with the bet
    /// multiplier when crediting a payout.
    /// </summary>
    public double crash;
    public int max_seconds;
    public int seconds;
    public bool won;
}
[Serializable]
public class Avatar{
    public string url;
    public int nums;
}
[Serializable]
public class Confirm{
    public string prefix;
    public int points;
    public string color;
    public double multipler;
}
