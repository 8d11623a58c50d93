/// <summary>
/// Pairs an IntVersionEx with its dotted text and rebuilds the text after each change made through
/// its methods; Compare treats a null argument as lower and returns 1.
/// </summary>
public class StringVersionEx
{
    public string version;

    public IntVersionEx intVersion;

    public StringVersionEx(string v)
    {
        // The text is rebuilt from the parsed numbers, so "01.2.3" is stored as "1.2.3" and
        // invalid input as "0.0.0".
        intVersion = new IntVersionEx(v);
        version = intVersion.ToStringVersion();
    }

    public void VersionAdd()
    {
        intVersion.Add();
        version = intVersion.ToStringVersion();
    }

    public void AddStringVersionEx(StringVersionEx v)
    {
        if (v == null)
            return;
        intVersion.AddIntVersionEx(v.intVersion);
        version = intVersion.ToStringVersion();
    }

    public void SetVersion(IntVersionEx iVersion)
    {
        version = iVersion.ToStringVersion();
        // Copies the argument's fields into this object's own IntVersionEx instead of keeping the
        // argument.
        iVersion.Copy(intVersion);
    }

    public int Compare(StringVersionEx v)
    {
        if (v == null)
            return 1;

        return intVersion.Compare(v.intVersion);
    }

    public int Compare(StringVersionEx v, int index)
    {
        if (v == null)
            return 1;

        return intVersion.Compare(v.intVersion, index);
    }

    public StringVersionEx Clone()
    {
        // Cloning reparses the text, so the clone gets its own IntVersionEx.
        return new StringVersionEx(version);
    }

}
