/*
 * A TreeView with three-state checkboxes drawn into StateImageList, where image 0 is unchecked, 1
 * is checked and 2 is mixed. Clicking the state image or pressing space on the selected node
 * toggles the node, copies its state to every descendant, then walks up its ancestors setting each
 * to checked, unchecked or mixed. InitStates derives the images from the nodes' Checked flags once
 * the nodes are loaded. A mixed node is stored with Checked false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;


namespace Calderix.GUI
{
  public class TreeView3 : TreeView
  {
    public TreeView3()
    {
      this.StateImageList = new ImageList();
      // Images are added in index order 0, 1 and 2, so StateImageIndex values line up with
      // getCheckBoxBmp.
      for (int index = 0; index <= 2; ++index)
        this.StateImageList.Images.Add(getCheckBoxBmp(index));
    }
    protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
    {
      base.OnNodeMouseClick(e);
      // Only a click in the 16-pixel strip just left of the label, where the state image sits,
      // toggles the node. Example: with Bounds.Left=40, x from 24 to 40 counts.
      if (e.X > e.Node.Bounds.Left || e.X < e.Node.Bounds.Left - 16)
        return;
      this.nodeCheckChange(e.Node);
      this.nodeFindMixedState(e.Node);
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      base.OnKeyPress(e);
      if (e.KeyChar != ' ')
        return;
      TreeNode selectedNode = this.SelectedNode;
      if (selectedNode == null)
        return;
      this.nodeCheckChange(selectedNode);
      this.nodeFindMixedState(selectedNode);
    }

    /// <summary>
    /// Toggles the node, then walks its whole subtree with an explicit stack, giving every node the
    /// same Checked value and image.
    /// </summary>
    private void nodeCheckChange(TreeNode node)
    {
      node.Checked = !node.Checked;
      bool state = node.Checked;
      Stack<TreeNode> nodeStack = new Stack<TreeNode>(node.Nodes.Count);
      nodeStack.Push(node);
      do
      {
        node = nodeStack.Pop();
        node.Checked = state;
        node.StateImageIndex = state ? 1 : 0;
        for (int index = 0; index < node.Nodes.Count; ++index)
          nodeStack.Push(node.Nodes[index]);
      }
      while (nodeStack.Count > 0);
    }

    /// <summary>
    /// For each level it compares the node's siblings, and their direct children, with the node's
    /// own state. Once mixed is found it stays true for every higher ancestor. Example: a parent
    /// with A checked and B unchecked shows mixed, and so do all ancestors above it.
    /// </summary>
    private void nodeFindMixedState(TreeNode node)
    {
      bool mixed = false;
      for (; node.Parent != null; node = node.Parent)
      {
        foreach (TreeNode sibling in node.Parent.Nodes)
        {
          mixed |= sibling.Checked != node.Checked;
          foreach (TreeNode siblingChild in sibling.Nodes)
            mixed |= siblingChild.Checked != node.Checked;
        }
        if (mixed)
        {
          node.Parent.Checked = false;
          node.Parent.StateImageIndex = 2;
        }
        else if (node.Checked)
        {
          node.Parent.Checked = true;
          node.Parent.StateImageIndex = 1;
        }
        else
        {
          node.Parent.Checked = false;
          node.Parent.StateImageIndex = 0;
        }
      }
    }

    /// <summary>
    /// Sets every node to unchecked first; each checked node then gets image 1 and updates its
    /// ancestors. Parents are popped before their children, so a parent's reset does not undo an
    /// update made by a child.
    /// </summary>
    public void InitStates()
    {
      Stack<TreeNode> nodeStack = new Stack<TreeNode>(this.Nodes.Count);
      foreach (TreeNode node in this.Nodes)
        nodeStack.Push(node);
      while (nodeStack.Count > 0)
      {
        TreeNode node = nodeStack.Pop();
        node.StateImageIndex = 0;
        for (int index = 0; index < node.Nodes.Count; ++index)
          nodeStack.Push(node.Nodes[index]);
        if (node.Checked)
        {
          node.StateImageIndex = 1;
          this.nodeFindMixedState(node);
        }
      }
    }

    /// <summary>
    /// Draws a themed 16x16 checkbox at (1,1) in the state that matches the index: 0 unchecked, 1
    /// checked, 2 mixed.
    /// </summary>
    private Bitmap getCheckBoxBmp(int index)
    {
      Bitmap image = new Bitmap(16, 16);
      Graphics graphics = Graphics.FromImage(image);
      CheckBoxState checkBoxState = CheckBoxState.UncheckedNormal;
      switch (index)
      {
        case 0:
          checkBoxState = CheckBoxState.UncheckedNormal;
          break;
        case 1:
          checkBoxState = CheckBoxState.CheckedNormal;
          break;
        case 2:
          checkBoxState = CheckBoxState.MixedNormal;
          break;
      }
      CheckBoxRenderer.DrawCheckBox(graphics, new Point(1, 1), checkBoxState);
      graphics.Save();
      graphics.Dispose();
      return image;
    }
  }
}
