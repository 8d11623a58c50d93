public class PackVersionEx
{
    public string          packname;
    public StringVersionEx intVersion;
    public string          previousPackPack;
    public string          md5Code;
    public long            packSize;
    public long            decodeSize;

    public PackVersionEx(StringVersionEx version, string sPackname, string previousPackPack, string md5Code, long packS, long decodeS)
    {
        packname = sPackname;
        intVersion = version;
        this.previousPackPack = previousPackPack;
        this.md5Code = md5Code;
        packSize = packS;
        decodeSize = decodeS;
    }

    /// <summary>
    /// Ordering uses only the version; name, md5 and sizes take no part.
    /// </summary>
    public int Compare(PackVersionEx v)
    {
        return intVersion.Compare(v.intVersion);
    }

    public PackVersionEx Clone()
    {
        // The clone shares the same StringVersionEx instance instead of copying it.
        return new PackVersionEx(intVersion, packname, previousPackPack, md5Code, packSize, decodeSize);
    }
}
