/*
 * Checks the wide string and string-vector helpers against their memory layout. A string is 24
 * bytes, with its length at offset 16 and its capacity at 20; a vector is 12 bytes holding first,
 * last and end pointers.
 */
using Xunit;

public unsafe class WStringTests
{
    static ushort* Chars(string text)
    {
        ushort* p = (ushort*)Module1.@new((uint)(text.Length + 1) * 2);
        for (int i = 0; i < text.Length; i++)
        {
            p[i] = text[i];
        }
        return p;
    }

    static std.wstring* New(string text)
    {
        std.wstring* p = (std.wstring*)Module1.@new(24u);
        Module1.WStringTidyInit(p);
        Module1.WStringAssignChars(p, Chars(text), (uint)text.Length);
        return p;
    }

    static string Text(std.wstring* p)
    {
        return new string((char*)Module1.WStringData(p), 0, *(int*)((nint)p + 16));
    }

    [Theory]
    [InlineData("abcab", "ab", 1u, 3u)]
    [InlineData("abcab", "ca", 0u, 2u)]
    [InlineData("abcab", "ac", 0u, uint.MaxValue)]
    [InlineData("abc", "", 2u, 2u)]
    [InlineData("abc", "", 4u, uint.MaxValue)]
    [InlineData("ab", "abc", 0u, uint.MaxValue)]
    public void FindWString(string hay, string needle, uint start, uint expected)
    {
        Assert.Equal(expected, Module1.FindWString(Chars(hay), (uint)hay.Length, start, Chars(needle), (uint)needle.Length));
    }

    [Fact]
    public void AssignAndAppendMoveTextBetweenInlineAndHeap()
    {
        std.wstring* p = New("short");
        // A short text fits inline, where the capacity is 7.
        Assert.Equal(7, *(int*)((nint)p + 20));
        Module1.WStringAppend(p, New(" and longer"));
        Assert.Equal("short and longer", Text(p));
        // The 16 characters exceed the inline room, so the text moves to the heap.
        Assert.True(*(int*)((nint)p + 20) >= 16);
        // The source points into the string's own data, and its first 5 characters, "short", are
        // still appended intact.
        Module1.WStringAppendChars(p, Module1.WStringData(p), 5u);
        Assert.Equal("short and longershort", Text(p));
        Module1.WStringAssign(p, New("x"));
        Assert.Equal("x", Text(p));
        Assert.Equal(0u, Module1.WStringFind(p, New("x"), 0u));
    }

    [Fact]
    public void VectorGrowsAndKeepsItsElements()
    {
        std.wstring_vector* v = (std.wstring_vector*)Module1.@new(12u);
        for (int i = 0; i < 20; i++)
        {
            Module1.WStringVectorPushBack(v, New("element number " + i));
        }
        int first = *(int*)v;
        // 20 elements of 24 bytes each put last 480 bytes past first, and the end pointer is at
        // least that far.
        Assert.Equal(20 * 24, *(int*)((nint)v + 4) - first);
        Assert.True(*(int*)((nint)v + 8) - first >= 20 * 24);
        for (int i = 0; i < 20; i++)
        {
            // Every element reads back intact after the buffer has grown.
            Assert.Equal("element number " + i, Text((std.wstring*)(first + i * 24)));
        }
        Module1.WStringVectorDestruct(v);
        // Destruction resets the first pointer to 0.
        Assert.Equal(0, *(int*)v);
    }
}
