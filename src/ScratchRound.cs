using System;

/// <summary>
/// A JSON payload for a scratch round. Field names are the wire keys.
/// </summary>
[Serializable]
public class ScratchRound{
    public string prefix;
    public int[] show_map;
    public int[] click_map;
    public string hash;
    public bool won;
    public bool lost;
    public int won_points;
}
