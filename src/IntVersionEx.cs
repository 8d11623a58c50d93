/*
 * Parses and holds a three-part dotted version as integers, compares versions field by field, and
 * adds to them with a base-100 carry so the two lower fields end below 100 after Add or
 * AddIntVersionEx.
 */
using System;

public class IntVersionEx
{
    public int First;
    public int Second;
    public int Third;

    public IntVersionEx(string version)
    {
        // Null, empty, anything that does not split into exactly three parts, or any part
        // int.Parse rejects gives 0.0.0; "1.2" and "1.x.3" both end as 0.0.0.
        if(string.IsNullOrEmpty(version))
        {
            First = 0;
            Second = 0;
            Third = 0;
            return;
        }
        string[] fieldlist = version.Split('.');
        if (fieldlist.Length != 3)
        {
            First = 0;
            Second = 0;
            Third = 0;
            return;
        }

        try
        {
            First = int.Parse(fieldlist[0]);
            Second = int.Parse(fieldlist[1]);
            Third = int.Parse(fieldlist[2]);
        }
        catch(Exception)
        {
            First = 0;
            Second = 0;
            Third = 0;
        }
    }

    public void Add()
    {
        Third++;
        Format();
    }

    public void AddIntVersionEx(IntVersionEx v)
    {
        if (v == null)
            return;
        Third += v.Third;
        Second += v.Second;
        First += v.First;
        Format();
    }

    void Format()
    {
        // Carries overflow upward: Third 105 becomes 5 with Second plus 1, and a Second of 100
        // then becomes 0 with First plus 1; First is never wrapped.
        int restThird = Third % 100;
        int carryToSecond = Third / 100;
        Third = restThird;
        Second += carryToSecond;

        int restSecond = Second % 100;
        int carryToFirst = Second / 100;
        Second = restSecond;
        First += carryToFirst;
    }

    public int Compare(IntVersionEx v)
    {
        // Returns the first nonzero field difference, so only the sign orders versions; 1.2.0
        // against 1.5.9 gives -3.
        int i = First - v.First;
        if (i != 0)
            return i;

        i = Second - v.Second;
        if (i != 0)
            return i;

        i = Third - v.Third;
        return i;
    }

    public int Compare(IntVersionEx v, int index)
    {
        int rindex = index >= 3 ? 3 : index;
        rindex = index <= 1 ? 1 : index;

        // Index 1 or less compares only First, 2 compares First then Second, and any other value
        // compares all three.
        int i = First - v.First;
        if (rindex == 1)
        {
            return i;
        }

        if (i != 0)
            return i;

        i = Second - v.Second;
        if(rindex == 2)
        {
            return i;
        }
        if (i != 0)
            return i;

        i = Third - v.Third;
        return i;
    }

    public string ToStringVersion(string separator = ".")
    {
        return First.ToString() + separator + Second.ToString() + separator + Third.ToString();
    }

    public void Copy(IntVersionEx version)
    {
        // Writes this version's fields into the argument, not the other way round.
        version.First = First;
        version.Second = Second;
        version.Third = Third;
    }
}
