/// <summary>
/// Holds a path with its size; Clone returns a new copy.
/// </summary>
public class TextLineEx
{
    public string path;
    public long size;
    public TextLineEx(string p, long s)
    {
        path = p;
        size = s;
    }

    public TextLineEx Clone()
    {
        return new TextLineEx(path, size);
    }
}
