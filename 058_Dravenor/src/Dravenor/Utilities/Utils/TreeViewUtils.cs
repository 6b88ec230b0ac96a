/*
 * Turns the nodes of a TreeView into flat lists, and builds nested TreeNode branches from
 * separator-delimited path strings. Both flatten methods follow the same loop: they seed a work
 * collection with the top-level nodes, then take one node at a time, append it to the result and
 * add its children. A queue gives level order and a stack gives depth-first order. The builder
 * adds to a root node supplied by the caller and reuses existing children whose text matches a
 * path segment, so paths that share a prefix end up under one branch.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// TreeView utilities
    /// </summary>
    public static class TreeViewUtils
    {
        /// <summary>
        /// Flattens the TreeView passed on through Breadth first search
        /// </summary>
        /// <param name="tree">The tree view</param>
        /// <returns>A list of treenodes</returns>
        public static List<TreeNode> FlattenBreath(TreeView tree)
        {
            var currentNode = default(TreeNode);
            var list = new List<TreeNode>();
            // First in, first out: every node at one depth is dequeued before any of its children,
            // so roots A, B where A has child A1 give A, B, A1.
            var Q = new Queue<TreeNode>();
            foreach (TreeNode node in tree.Nodes)
            {
                Q.Enqueue(node);
            }

            while (Q.Count > 0)
            {
                currentNode = Q.Dequeue();
                if (currentNode != null)
                {
                    list.Add(currentNode);
                    if (currentNode.Nodes != null)
                    {
                        if (currentNode.Nodes.Count > 0)
                        {
                            foreach (TreeNode child in currentNode.Nodes)
                            {
                                Q.Enqueue(child);
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Flattens the TreeView passed on through Depth first search
        /// </summary>
        /// <param name="tree">The tree view</param>
        /// <returns>A list of tree nodes</returns>
        public static List<TreeNode> FlattenDepth(TreeView tree)
        {
            var currentNode = default(TreeNode);
            var list = new List<TreeNode>();
            // Nodes come off the stack in reverse push order, so the last top-level node and,
            // under each parent, the last child are visited first: roots A, B where A has children
            // A1, A2 give B, A, A2, A1.
            var S = new Stack<TreeNode>();
            foreach (TreeNode node in tree.Nodes)
            {
                S.Push(node);
            }

            while (S.Count > 0)
            {
                currentNode = S.Pop();
                if (currentNode != null)
                {
                    // A node is added before its children are pushed, so each parent comes before
                    // its descendants in the list.
                    list.Add(currentNode);
                    if (currentNode.Nodes != null)
                    {
                        if (currentNode.Nodes.Count > 0)
                        {
                            foreach (TreeNode child in currentNode.Nodes)
                            {
                                S.Push(child);
                            }
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Builds a hierarchical TreeView from a plain text list.
        /// As an example, it can convert:
        /// ----------------------------
        /// Folder1\\Folder2\\FileName1
        /// Folder1\\Folder2\\FileName2
        /// ----------------------------
        /// 
        /// In a hierarchically structured TreeView:
        /// 
        /// Folder1
        /// ----Folder2
        /// --------FileName1
        /// --------FileName2
        /// </summary>
        /// <param name="tvRootNode">The treeview root node which will contain the treenodes that constitute the hierarchical list</param>
        /// <param name="myList">The list of strings to convert</param>
        /// <param name="pathSeparator">The char that indicates the separator between nodes</param>
        public static bool BuildFolderTreeViewFromList(ref TreeNode tvRootNode, List<string> myList, char pathSeparator = '\\')
        {
            string[] nodeChain = default(string[]);
            var nodeCollection = default(TreeNodeCollection);
            var currentNode = default(TreeNode);
            var outerNode = default(TreeNode);
            // The catch only rethrows, so the method either throws or returns true; an empty list
            // also returns true with nothing added.
            var success = false;
            currentNode = default(TreeNode);
            try
            {
                foreach (var chain in myList)
                {
                    // Splitting "Folder1\\Folder2\\FileName1" on the default backslash gives three
                    // segments, one per tree level; adjacent or trailing separators give empty
                    // segments, which become nodes with empty text.
                    nodeChain = chain.Split(pathSeparator);
                    // This branch runs at most once, for the first string and only if the root
                    // starts with no children, because it fills the root; it chains each segment
                    // under the previous one without looking for matches.
                    if (tvRootNode.Nodes.Count == 0)
                    {
                        for (var j = 0; j <= nodeChain.Length - 1; j++)
                        {
                            var treeNode = new TreeNode(nodeChain[j]);
                            // Name appends the segment's depth index, so Folder2 at depth 1 is
                            // named Folder21; later lookups compare Text, which holds the bare
                            // segment.
                            treeNode.Name = nodeChain[j] + j;
                            treeNode.Text = nodeChain[j];
                            treeNode.Tag = 0;
                            // currentNode is null only for the first segment, which goes under the
                            // root; each later segment goes under the node created just before it.
                            if (currentNode == null)
                            {
                                tvRootNode.Nodes.Add(treeNode);
                                currentNode = treeNode;
                            }
                            else
                            {
                                currentNode.Nodes.Add(treeNode);
                                currentNode = treeNode;
                            }
                        }
                    }
                    else
                    {
                        nodeCollection = tvRootNode.Nodes;
                        for (var k = 0; k <= nodeChain.Length - 1; k++)
                        {
                            var nodeExists = false;
                            foreach (TreeNode tn in nodeCollection)
                            {
                                // The comparison is case-sensitive, so Folder1 and folder1 become
                                // separate siblings, and the first matching child is the one
                                // followed.
                                if (tn.Text.Equals(nodeChain[k]))
                                {
                                    nodeExists = true;
                                    nodeCollection = tn.Nodes;
                                    break;
                                }
                            }

                            // A missing segment gets a new node and the walk continues inside it,
                            // so the rest of this string's segments are all created new; a string
                            // already present in full adds nothing.
                            if (!nodeExists)
                            {
                                outerNode = new TreeNode(nodeChain[k]);
                                outerNode.Name = nodeChain[k] + k;
                                outerNode.Text = nodeChain[k];
                                outerNode.Tag = 0;
                                nodeCollection.Add(outerNode);
                                nodeCollection = outerNode.Nodes;
                            }
                        }
                    }
                }

                success = true;
            }
            catch (System.Exception)
            {
                throw;
            }

            return success;
        }
    }
}
