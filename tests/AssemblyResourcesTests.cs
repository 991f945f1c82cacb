/*
 * Tests the resource helpers against the library's own embedded logo: each read path, as text,
 * bytes and stream, must yield the same text, and resource lookup, stream copying and the version
 * and location reports are checked too. Library is the assembly that defines AssemblyResources, so
 * the Utility calls and the calls given Library must agree.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using EVNEBEX.Utility;
using Xunit;

public class AssemblyResourcesTests
{
    const string Logo = "EVNEBEX.Utility.Media.logo.txt";
    static readonly Assembly Library = typeof(AssemblyResources).Assembly;

    [Fact]
    public void ReadsTheLogoAsTextBytesAndStream()
    {
        string text = AssemblyResources.ReadUtilityResource(Logo);
        Assert.StartsWith("EVNEBEX.Utility", text);
        Assert.Equal(text, AssemblyResources.ReadResource(Logo, Library));
        Assert.Equal(text, Encoding.UTF8.GetString(AssemblyResources.ReadUtilityBinaryResource(Logo)));
        Assert.Equal(text, Encoding.UTF8.GetString(AssemblyResources.ReadBinaryResource(Logo, Library)));
        using (var reader = new StreamReader(AssemblyResources.GetUtilityResourceStream(Logo)))
            Assert.Equal(text, reader.ReadToEnd());
        using (var reader = new StreamReader(AssemblyResources.GetResourceStream(Logo, Library)))
            Assert.Equal(text, reader.ReadToEnd());
    }

    [Fact]
    public void TellsWhichResourcesExist()
    {
        Assert.True(AssemblyResources.ResourceExists(Logo, Library));
        Assert.False(AssemblyResources.ResourceExists("EVNEBEX.Utility.Media.none.txt", Library));
        // This overload takes the assembly by its name, here the library's simple name, before the
        // resource name.
        Assert.True(AssemblyResources.ResourceExists("EVNEBEX.Utility", Logo));
        // A missing resource makes ReadResource throw an ArgumentException or a type derived from
        // it.
        Assert.ThrowsAny<ArgumentException>(() => AssemblyResources.ReadResource("none", Library));
        // The manifest listing has each resource name followed by a newline.
        Assert.Contains(Logo + "\n", AssemblyResources.GetManifestContents(Library));
    }

    [Fact]
    public void CopyStreamCopiesEveryByte()
    {
        byte[] data = new byte[1000];
        new Random(1).NextBytes(data);
        var destination = new MemoryStream();
        // A buffer of 7 does not divide 1000, so after 142 full passes the last one copies the
        // remaining 6 bytes.
        AssemblyResources.CopyStream(new MemoryStream(data), destination, 7);
        Assert.Equal(data, destination.ToArray());
    }

    [Fact]
    public void TellsTheLibrarysVersionAndFolder()
    {
        Assert.Equal("EVNEBEX.Utility, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null Version: 1.0.0.0",
            AssemblyResources.GetUtilitiesAssemblyVersion());
        Assert.True(File.Exists(Path.Combine(AssemblyResources.GetUtilitiesAssemblyLocation(), "EVNEBEX.Utility.dll")));
        Assert.Equal(AssemblyResources.GetUtilitiesAssemblyLocation(), AssemblyResources.GetAssemblyLocation(Library));
    }
}
