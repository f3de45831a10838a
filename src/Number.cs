/// <summary>
/// Holds a number together with its min_position and max_position, all set through the constructor.
/// </summary>
public class Number{
    public int number;
    public int min_position;
    public int max_position;
    public Number(int number, int min_position, int max_position){
        this.number = number;
        this.min_position = min_position;
        this.max_position = max_position;
    }
}
