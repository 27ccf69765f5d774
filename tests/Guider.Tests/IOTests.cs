/*
 * Runs dictionaries of curve metadata through IO.Export and IO.Import using temporary files. A
 * saved set must load back equal. Text that is not a saved set must load as null and stay
 * unchanged. A set holding a value of some other type must be refused. A file held open by another
 * reader must still load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataFormat;
using Guider;
using Xunit;

public class IOTests
{
    [Fact]
    public void ASavedSetComesBackUnchanged()
    {
        // Built as MainWindow's Export builds it: each curve's key and the meta its Save gives.
        var saved = new Dictionary<string, Object>
        {
            { "MCBBLC16", new BLMeta { Type = "BL", Name = "MCBBLC16", Alias = "MCB-BL-C-16", In = "16", Ii = "10", CurrentStatus = Status.Common } },
            { "ACBBWN2000", new ACB_BWMeta { Type = "ACB_BWN", Name = "ACBBWN2000", Alias = "ACB-BWN-2000-3P-2000A", In = "2000", Ir = "1", Tr = "24",
                Isd = "4", Tsd = "0.2", I2t = "OFF", Ii = "8", CurveType = 3, CurrentStatus = Status.Selected } },
        };
        // GetTempFileName creates an empty file, which Export then overwrites.
        string path = Path.GetTempFileName();

        IO.Export(saved, path);
        var loaded = (Dictionary<string, Object>)IO.Import(path);
        File.Delete(path);

        Assert.Equal(saved, loaded);
    }

    [Fact]
    public void AFileThatIsNoSavedSetComesBackNull()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "not a saved set");

        Assert.Null(IO.Import(path));
        // Import puts the file's bytes back as they were.
        Assert.Equal("not a saved set", File.ReadAllText(path));
        File.Delete(path);
    }

    [Fact]
    public void ASavedSetThatHoldsOtherTypesIsRefused()
    {
        // Version is a valid .NET type that is not one of the curve meta classes, so Import
        // returns null for it even though the file is a well-formed saved set.
        var saved = new Dictionary<string, Object> { { "MCBBLC16", new Version(1, 0) } };
        string path = Path.GetTempFileName();

        IO.Export(saved, path);

        Assert.Null(IO.Import(path));
        File.Delete(path);
    }

    [Fact]
    public void AFileThatAnotherProgramHoldsOpenForReadingIsImported()
    {
        var saved = new Dictionary<string, Object> { { "MCBBLC16", new BLMeta { Type = "BL", Name = "MCBBLC16", In = "16" } } };
        string path = Path.GetTempFileName();
        IO.Export(saved, path);

        // This handle lets others share the file for reading only, so Import succeeds only if it
        // opens the file without asking for write access.
        using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            Assert.Equal(saved, IO.Import(path));
        File.Delete(path);
    }
}
