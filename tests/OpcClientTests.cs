/*
 * Drives an OPC client through the running program's "opc" commands and checks the HRESULTs,
 * variant types, values and browse results it prints. The device text gives Camera1 an Int input,
 * PartCount, and a String input, Label.
 */
using System.IO;
using Xunit;

public class OpcClientTests
{
    const string Devices = "device;Camera1;127.0.0.1\ninput;PartCount;2;42\ninput;Label;4;OK\n";

    [Fact]
    public void ValidateAndReadFollowTheDevice()
    {
        using (ProgramRun run = new ProgramRun(Devices))
        {
            // vt=3 is the VARIANT type of a 32-bit integer, matching PartCount's type 2.
            Assert.True(run.SendUntil("opc validate Camera1.PartCount", "hr=0x00000000 vt=3 access=1"));
            // 0xC0040007 is OPC_E_UNKNOWNITEMID.
            Assert.True(run.SendUntil("opc validate Camera1.Nothing", "hr=0xC0040007"));
            Assert.True(run.SendUntil("opc read Camera1.PartCount", "hr=0x00000000 vt=3 value=42 quality=0x00C0"));
            // Reads follow the device file, so the new value shows without a restart.
            File.WriteAllText(run.Devices, Devices.Replace("42", "43"));
            Assert.True(run.SendUntil("opc read Camera1.PartCount", "value=43"));
            // Reading an unknown item gives S_FALSE (1) rather than an error.
            Assert.True(run.SendUntil("opc read Camera1.Nothing", "hr=0x00000001"));
            File.WriteAllText(run.Devices, "");
            // With no devices left, Label reads back empty with quality 0.
            Assert.True(run.SendUntil("opc read Camera1.Label", "hr=0x00000001 vt=0 value=(empty) quality=0x0000"));
        }
    }

    [Fact]
    public void BrowseMovesThroughBranchesAndFlatListFollowsNewDevices()
    {
        using (ProgramRun run = new ProgramRun(Devices))
        {
            Assert.True(run.SendUntil("opc browse", "branch Camera1"));
            // Going up from the root and going down into an unknown branch both give E_INVALIDARG.
            Assert.True(run.SendUntil("opc up", "up: hr=0x80070057"));
            Assert.True(run.SendUntil("opc down Camera9", "down: hr=0x80070057"));
            Assert.True(run.SendUntil("opc down Camera1", "down: hr=0x00000000"));
            Assert.True(run.SendUntil("opc browse", "leaf Label"));
            Assert.True(run.SendUntil("opc itemid Label", "id=Camera1.Label"));
            // Inside Camera1, the name Camera1 is not a leaf and gets E_INVALIDARG.
            Assert.True(run.SendUntil("opc itemid Camera1", "hr=0x80070057"));
            Assert.True(run.SendUntil("opc up", "up: hr=0x00000000"));
            Assert.True(run.SendUntil("opc flat", "item Camera1.Label"));
            // A device added to the file appears in the next flat listing.
            File.WriteAllText(run.Devices, Devices + "device;Camera2;127.0.0.2\ninput;Ready;1;false\n");
            Assert.True(run.SendUntil("opc flat", "item Camera2.Ready"));
        }
    }

    [Fact]
    public void LoginIsRefusedAndAccessChecksPass()
    {
        using (ProgramRun run = new ProgramRun(Devices))
        {
            // Login is refused with E_ACCESSDENIED.
            Assert.True(run.SendUntil("opc login user secret", "login: hr=0x80070005"));
            Assert.True(run.SendUntil("opc access Camera1.Label", "access: hr=0x00000000"));
        }
    }
}
