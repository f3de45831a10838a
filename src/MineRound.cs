/*
 * Serializable round data for a mine game, with map arrays, win and loss flags and a hash, that
 * JsonUtility can fill.
 */
using System;

[Serializable]
public class MineRound{
    public string prefix;
    public int points;
    public int bombs;
    public int[] map;
    public int[] end_bombs;
    public bool lost;
    public bool won;
    public string hash;
}
