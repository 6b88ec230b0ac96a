/*
 * Models the result of a large-file scan. LargeFileScan holds a size threshold, a disk-usage
 * threshold and the root of a tree of LargeFileScanNode entries. Each node has a name, a numeric
 * type, a length, a smallFileFolderCnt counter and a list of children. Cloning the struct is
 * shallow, so the copy shares the same root node and the same tree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    #region Data Structures

    /// <summary>
    /// The two private fields back the public threshold properties, while rootNode is a public
    /// field.
    /// </summary>
    public struct LargeFileScan : ICloneable
    {
        long LFScanSizeMinimumb;
        int LFScanDiskUsageMinimumb;
        [DataMember] public LargeFileScanNode rootNode;

        // Public properties for the structure members
        [DataMember]
        public long LargeFileScanSizeMinimum
        {
            get { return LFScanSizeMinimumb; }
            set { LFScanSizeMinimumb = value; }
        }
        [DataMember]
        public int LargeFileScanDiskUsageMinimum
        {
            get { return LFScanDiskUsageMinimumb; }
            set { LFScanDiskUsageMinimumb = value; }
        }
        /// <summary>
        /// Calling this() zero-fills every field first. Older C# rules require a struct to be fully
        /// assigned before its property setters can run.
        /// </summary>
        public LargeFileScan(long largeFileScanSizeMinimum,
                         int largeFileScanDiskUsageMinimum,
                         LargeFileScanNode root) : this()
        {
            LargeFileScanSizeMinimum = largeFileScanSizeMinimum;
            LargeFileScanDiskUsageMinimum = largeFileScanDiskUsageMinimum;
            rootNode = root;
        }

        /// <summary>
        /// To clone the value...
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Returns a boxed copy of the struct. Only the rootNode reference is copied, not the
            // tree, so an edit to any node shows through both the original and the clone.
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Class used to represent a node on the tree-like structure for reporting what files are taking the more space on the target
    /// </summary>
    public class LargeFileScanNode
    {
        string nameb;
        int typeb;
        ulong lengthb;
        long smallFileFolderCntb;
        List<LargeFileScanNode> childrenb;

        /// <summary>
        /// Optional arguments allow a leaf node to be made from a name alone. Because length is
        /// unsigned, it can never be negative.
        /// </summary>
        public LargeFileScanNode(string _name,
                                 List<LargeFileScanNode> _children = null,
                                 long _smallFileFolderCnt = 0,
                                 Int32 _type = 0,
                                 ulong _length = 0)
        {
            name = _name;
            smallFileFolderCnt = _smallFileFolderCnt;
            // A null argument is replaced with an empty list, so children is never null after
            // construction. A list that is passed in is stored by reference and is not copied.
            if (_children != null)
            {
                children = _children;
            }
            else
            {
                children = new List<LargeFileScanNode>();
            }
            type = _type;
            length = _length;
        }

        // Public properties for the class members
        public string name
        {
            get { return nameb; }
            set { nameb = value; }
        }
        public int type
        {
            get { return typeb; }
            set { typeb = value; }
        }
        public ulong length
        {
            get { return lengthb; }
            set { lengthb = value; }
        }
        public long smallFileFolderCnt
        {
            get { return smallFileFolderCntb; }
            set { smallFileFolderCntb = value; }
        }
        public List<LargeFileScanNode> children
        {
            get { return childrenb; }
            set { childrenb = value; }
        }
    }

    #endregion
}
