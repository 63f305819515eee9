/*
 * Checks device discovery in two ways: through the running program's window, and by calling
 * Module1 directly on an application built in memory. The device text has one
 * "device;name;address" line followed by "input;name;type;value" lines for that device.
 */
using System;
using System.IO;
using VisionSDK;
using Xunit;

public unsafe class DeviceTests
{
    const string TwoDevices = "device;Camera1;127.0.0.1\ninput;PartPresent;1;true\ninput;PartCount;2;42\ndevice;Camera2;127.0.0.2\ninput;Score;3;0.87\n";

    /// <summary>
    /// Wraps Module1.Text for the tree lookups below.
    /// </summary>
    static ushort* Text(string text)
    {
        return Module1.Text(text);
    }

    [Fact]
    public void DiscoveredDevicesFillTheTreeAndAClickSelects()
    {
        using (ProgramRun run = new ProgramRun(TwoDevices))
        {
            // Command 32771 shows the main window, whose tree control is 1004.
            run.Send("cmd 32771");
            Assert.True(run.SendUntil("show", "Score"));
            string output = run.Output;
            string tree = output.Substring(output.LastIndexOf("tree 1004"));
            // Devices and their inputs appear in the order the text lists them.
            Assert.Matches(@"tree 1004\s+Camera1\s+PartPresent\s+PartCount\s+Camera2\s+Score", tree);
            run.Send("click 1004 PartCount");
            // The clicked input is shown with a leading "* ".
            Assert.True(run.SendUntil("show", "* PartCount"));
        }
    }

    [Fact]
    public void SecondDiscoveryKeepsOneBranchAndSetsAChangedType()
    {
        string file = Path.GetTempFileName();
        // Discover reads devices from the file named by IMPACT_DEVICES, so rewriting the file
        // changes the next result.
        Environment.SetEnvironmentVariable("IMPACT_DEVICES", file);
        // A 336-byte application built directly. DiscoverDevices is called on this thread, with no
        // discovery thread running.
        CImpactOPCServerApp* app = Module1.AppConstruct((CImpactOPCServerApp*)Module1.@new(336u));
        CItemTree* tree = (CItemTree*)((nint)app + 292);
        File.WriteAllText(file, TwoDevices);
        Module1.DiscoverDevices(app, VisionDevice.Discover());
        // PartCount changes from type 2 (Int) to type 3 (Double).
        File.WriteAllText(file, TwoDevices.Replace("PartCount;2;42", "PartCount;3;4.5"));
        Module1.DiscoverDevices(app, VisionDevice.Discover());
        // The names and addresses are the same, so the second pass updated the existing nodes and
        // the count at offset 304 stays 2.
        Assert.Equal(2, *(int*)((nint)app + 304));
        CItemNode* first = Module1.ItemTreeGetRoot(tree);
        CItemNode* second = Module1.ItemTreeGetNextSibling(tree, first);
        // Exactly two top-level branches remain, one per camera.
        Assert.True(second != null && Module1.ItemTreeGetNextSibling(tree, second) == null);
        CDerivedItem* count = Module1.ItemTreeFindItem(tree, Text("Camera1.PartCount"));
        // The item's type word at offset 20 is now 5, the VARIANT type of a double.
        Assert.Equal(5, *(ushort*)((nint)count + 20));
        int inputs = 0;
        for (CItemNode* node = Module1.ItemTreeGetChild(tree, first); node != null; node = Module1.ItemTreeGetNextSibling(tree, node))
        {
            inputs++;
        }
        // Camera1 still has two inputs, so the second pass added no duplicates.
        Assert.Equal(2, inputs);
        Module1.AppDestruct(app);
        File.Delete(file);
    }

    [Fact]
    public void TreeInsertionRules()
    {
        CItemTree* tree = (CItemTree*)Module1.@new(8u);
        // Sentinel parent and position values, passed below as top and last.
        CItemNode* top = (CItemNode*)(-65536);
        CItemNode* last = (CItemNode*)(-65535);
        CItemNode* a = Module1.ItemTreeInsertNode(tree, Text("A"), null, top, last);
        CItemNode* b = Module1.ItemTreeInsertNode(tree, Text("B"), null, top, last);
        Assert.True(Module1.ItemTreeGetRoot(tree) == a && Module1.ItemTreeGetNextSibling(tree, a) == b);
        // A name already present at the same level gives null.
        Assert.True(Module1.ItemTreeInsertNode(tree, Text("A"), null, top, last) == null);
        CDerivedItem* item = (CDerivedItem*)Module1.@new(56u);
        CItemNode* x = Module1.ItemTreeInsertNode(tree, Text("X"), null, b, last);
        CItemNode* y = Module1.ItemTreeInsertNode(tree, Text("Y"), item, b, last);
        Assert.True(Module1.ItemTreeGetChild(tree, b) == x && Module1.ItemTreeGetNextSibling(tree, x) == y);
        Assert.True(Module1.ItemTreeGetParent(tree, y) == b);
        Assert.True(Module1.ItemTreeInsertNode(tree, Text("Y"), null, b, last) == null);
        // The same name under a different parent is allowed.
        Assert.True(Module1.ItemTreeInsertNode(tree, Text("Y"), null, a, last) != null);
        // A null position makes the insert fail.
        Assert.True(Module1.ItemTreeInsertNode(tree, Text("W"), null, b, null) == null);
        // Items are found by their dotted path from the top.
        Assert.True(Module1.ItemTreeFindItem(tree, Text("B.Y")) == item);
        Assert.True(Module1.ItemTreeFindItem(tree, Text("B.Z")) == null);
        CItemTree* other = (CItemTree*)Module1.@new(8u);
        // A parent node from another tree is refused.
        Assert.True(Module1.ItemTreeInsertNode(other, Text("Q"), null, b, last) == null);
    }
}
