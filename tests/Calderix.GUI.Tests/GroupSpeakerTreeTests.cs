/*
 * Exercises the volume group widget, the speaker widget and the three-state checkbox tree through
 * their public input methods and the helpers in T. The volume group tests connect Volume items and
 * check that fader drags, typed values, the mute button and menu entries reach every connected
 * item. The speaker tests check the name text, the context menu actions, position storage through
 * a panel drag, and marking shared across groups and stacks. The tree test drives a TreeView3
 * subclass whose clicks and key presses call the protected handlers directly.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Calderix.Communication.Types;
using Calderix.GUI;
using Xunit;

public class GroupSpeakerTreeTests
{
    [Fact]
    public void VolumeGroupFaderEditAndMuteDriveAllItsVolumes()
    {
        GuiVolumeGroupWidget g = new GuiVolumeGroupWidget(T.Skin(), true, true, T.Dict());
        g.Visible = true;
        Volume v1 = new Volume(1, 1, true), v2 = new Volume(2, 1, true);
        // ConnectData drops the Filter, so only the two volumes are counted.
        g.ConnectData(new List<DataType> { v1, v2, new Filter(1, 1, true) });
        Assert.Equal(2, g.ConnectedDataList.Count);

        // Dragging the fader upward from y 85 to 60 raises the gain, and both volumes get the same
        // value.
        T.Drag(g, 25, 85, 25, 60);
        Assert.True(v1.Gain > 0);
        Assert.Equal(v1.Gain, v2.Gain);

        // Clicking at 14,205 opens the value field, and typing minus, 2, 0 and Return enters -20
        // for every connected volume.
        T.Click(g, 14, 205);
        T.Key(g, Keys.Subtract, Keys.D2, Keys.D0, Keys.Return);
        Assert.Equal(new[] { -20.0, -20.0 }, new[] { v1.Gain, v2.Gain });

        T.Click(g, 15, 190);
        Assert.True(v1.On && v2.On);

        int configures = 0, deletes = 0;
        g.Configure += delegate { configures++; };
        g.Delete += delegate { deletes++; };
        T.MenuClick(g, "Configure");
        // Delete also disconnects all data, which leaves the list empty.
        T.MenuClick(g, "Delete");
        Assert.Equal(new[] { 1, 1 }, new[] { configures, deletes });
        Assert.Empty(g.ConnectedDataList);
    }

    [Fact]
    public void ResetConnectedDataStopsFollowingTheVolumes()
    {
        GuiVolumeGroupWidget g = new GuiVolumeGroupWidget(T.Skin(), false, false, T.Dict());
        g.Visible = true;
        Volume v = new Volume(1, 1, true);
        g.ConnectData(v);
        // After the reset, the mute click and a gain change on v no longer touch the widget or
        // mark it for redraw.
        g.ResetConnectedData();
        Assert.Empty(g.ConnectedDataList);
        T.Click(g, 15, 190);
        Assert.False(v.On);
        v.Gain = -30;
        T.Render(g, 110, 225);
        Assert.False(g.Update);
    }

    private static GuiSpeakerWidget speaker(CurrentSpeakerPresetName preset, int stackId, string preName)
    {
        // Both images are blank 120 by 45 bitmaps, and the stack id and pre-name decide the text
        // shown.
        return new GuiSpeakerWidget(T.Img(120, 45), T.Img(120, 45), preset, 0, stackId, 2, preName, T.Dict());
    }

    [Fact]
    public void SpeakerShowsNameIdAndChannel()
    {
        CurrentSpeakerPresetName preset = new CurrentSpeakerPresetName(3, 2, false);
        GuiSpeakerWidget s = speaker(preset, 0, "Stack");
        // With stack id 0 and no NameDisplay, the text falls back to "Unnamed speaker". With stack
        // id 1, the pre-name is shown instead.
        Assert.Equal("Unnamed speaker", s.Text);
        Assert.Equal(new[] { 3, 2 }, new[] { s.DeviceAddr, s.Channel });
        Assert.Equal("Stack", speaker(preset, 1, "Stack").Text);

        // The text follows a later NameDisplay change with no further call.
        preset.NameDisplay = "Top";
        Assert.Equal("Top", s.Text);
    }

    [Fact]
    public void SpeakerMenuActsOnDisplayLightOrRaisesItsName()
    {
        GuiSpeakerWidget s = speaker(new CurrentSpeakerPresetName(3, 2, false), 0, "");
        DisplayLight light = new DisplayLight(3, 0, false);
        s.DisplayLight = light;
        List<string> clicked = new List<string>();
        s.ContextMenuClicked += (o, e) => clicked.Add(e.Name);

        // Sign and LightOn switch the connected DisplayLight directly. Every other entry only
        // raises ContextMenuClicked with its name, in click order.
        T.MenuClick(s, "Sign");
        T.MenuClick(s, "LightOn");
        Assert.True(light.Sign && light.On);
        T.MenuClick(s, "LightOff");
        Assert.False(light.On);
        foreach (string name in new[] { "Load", "Save", "Speaker", "SpeakerDatabase", "Rename", "Combine", "Release", "Group", "UnGroup", "Database", "Routing" })
            T.MenuClick(s, name);
        Assert.Equal(new List<string> { "Load", "Save", "Speaker", "SpeakerDatabase", "Rename", "Combine", "Release", "Group", "UnGroup", "Database", "Routing" }, clicked);

        // Unmarking a speaker takes its sign down.
        s.Unmark();
        Assert.False(light.Sign);
    }

    [Fact]
    public void SpeakerPositionIsStoredAndRead()
    {
        TestPanel p = new TestPanel();
        GuiSpeakerWidget s = speaker(new CurrentSpeakerPresetName(3, 2, false), 0, "");
        s.X = 100;
        s.Y = 50;
        SpeakerPosition position = new SpeakerPosition(3, 2, false);
        // Connecting copies the widget's current 100,50 into the position, and later position
        // changes move the widget.
        s.ConnectPosition(position);
        Assert.Equal(new[] { 100, 50 }, new[] { position.X, position.Y });

        position.X = 300;
        Assert.Equal(300, s.X);
        p.Add(s);
        // Dragging from 305,55 to 338,78 is a move of 33,23 from 300,50, yet the widget lands on
        // 330,70 rather than 333,73.
        p.Down(305, 55);
        p.Move(338, 78);
        p.Up(338, 78);
        Assert.Equal(new[] { 330, 70 }, new[] { position.X, position.Y });

        // With StorePosition off, moving the widget leaves the stored position alone.
        s.StorePosition = false;
        s.X = 0;
        Assert.Equal(330, position.X);
    }

    [Fact]
    public void GroupAndCombineMarkMembersTogether()
    {
        GuiSpeakerWidget a = speaker(new CurrentSpeakerPresetName(1, 1, false), 0, "");
        GuiSpeakerWidget b = speaker(new CurrentSpeakerPresetName(2, 1, false), 0, "");
        GuiSpeakerWidget c = speaker(new CurrentSpeakerPresetName(3, 1, false), 0, "");
        List<GuiSpeakerWidget> group = new List<GuiSpeakerWidget> { a, b };
        // Both members are given the same list. Marking one then marks the other, while c, outside
        // the group, stays unmarked.
        a.Group(group);
        b.Group(group);
        a.Mark();
        Assert.True(b.IsMarked);
        Assert.False(c.IsMarked);
        a.UnGroup();
        Assert.False(b.IsMarked);
        Assert.Null(a.SpkGroupList);

        List<GuiSpeakerWidget> stack = new List<GuiSpeakerWidget> { a, c };
        a.Combine(stack);
        c.Combine(stack);
        // c was built at device address 3, so StackedWith(3) holds. b, at address 2, is not in the
        // stack.
        Assert.True(a.IsInStack && a.StackedWith(3));
        Assert.False(a.StackedWith(2));
        c.Mark();
        Assert.True(a.IsMarked);
        // Release takes a out of the stack, so marking no longer spreads and both stack queries
        // turn false.
        a.Release();
        Assert.False(c.IsMarked);
        Assert.False(a.IsInStack || a.StackedWith(3));
    }

    private class Tree : TreeView3
    {
        /// <summary>
        /// ClickBox hits 8 pixels left of the node label, where the check image sits. ClickText
        /// hits inside the label.
        /// </summary>
        public void ClickBox(TreeNode n) { OnNodeMouseClick(new TreeNodeMouseClickEventArgs(n, MouseButtons.Left, 1, n.Bounds.Left - 8, n.Bounds.Top + 2)); }
        public void ClickText(TreeNode n) { OnNodeMouseClick(new TreeNodeMouseClickEventArgs(n, MouseButtons.Left, 1, n.Bounds.Left + 5, n.Bounds.Top + 2)); }
        public void Space() { OnKeyPress(new KeyPressEventArgs(' ')); }
    }

    private static int[] states(params TreeNode[] nodes)
    {
        // The assertions read state image index 0 as unchecked, 1 as checked and 2 as mixed.
        return System.Array.ConvertAll(nodes, n => n.StateImageIndex);
    }

    [Fact]
    public void TreeCheckboxesToggleSubtreesAndShowMixedParents()
    {
        Tree tree = new Tree();
        TreeNode root = tree.Nodes.Add("root");
        TreeNode a = root.Nodes.Add("a");
        TreeNode a1 = a.Nodes.Add("a1");
        TreeNode a2 = a.Nodes.Add("a2");
        TreeNode b = root.Nodes.Add("b");
        tree.InitStates();

        tree.ClickBox(a);
        Assert.True(a.Checked && a1.Checked && a2.Checked);
        // Checking a checks its children, and root shows mixed because b is still unchecked.
        Assert.Equal(new[] { 2, 1, 1, 1, 0 }, states(root, a, a1, a2, b));
        tree.ClickBox(b);
        Assert.Equal(new[] { 1, 1 }, states(root, b));
        Assert.True(root.Checked);

        tree.SelectedNode = a1;
        // Space toggles the selected node, so a1 goes off and both a and root become mixed.
        tree.Space();
        Assert.False(a1.Checked);
        Assert.Equal(new[] { 2, 2, 0, 1 }, states(root, a, a1, a2));

        // A click on the label does not toggle the node, so a2 stays checked.
        tree.ClickText(a2);
        Assert.True(a2.Checked);

        Tree loaded = new Tree();
        TreeNode r = loaded.Nodes.Add("r");
        TreeNode x = r.Nodes.Add("x");
        TreeNode y = r.Nodes.Add("y");
        x.Checked = true;
        // InitStates derives the images from Checked values set beforehand, so r shows mixed.
        loaded.InitStates();
        Assert.Equal(new[] { 2, 1, 0 }, states(r, x, y));
    }
}
