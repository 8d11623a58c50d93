/// <summary>
/// Records one pack: its name, version, the pack it follows, an MD5 code and its packed and decoded
/// sizes, and orders packs by version.
/// </summary>
public class PackVersionEx
{
    public string          packname;
    public StringVersionEx version;
    public string          previousPack;
    public string          md5Code;
    public long            packSize;
    public long            decodeSize;

    public PackVersionEx(StringVersionEx version, string packName, string previousPack, string md5Code, long packSize, long decodeSize)
    {
        packname = packName;
        this.version = version;
        this.previousPack = previousPack;
        this.md5Code = md5Code;
        this.packSize = packSize;
        this.decodeSize = decodeSize;
    }

    public int Compare(PackVersionEx v)
    {
        return version.Compare(v.version);
    }

    public PackVersionEx Clone()
    {
        // The clone gets the same StringVersionEx object, so changing the clone's version in place
        // also changes the original's.
        return new PackVersionEx(version, packname, previousPack, md5Code, packSize, decodeSize);
    }
}
