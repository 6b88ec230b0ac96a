using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Executable task setting struct.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct ExecutableTaskSetting
    {
        /// <summary>
        /// Executable task id.
        /// </summary>
        [DataMember]
        public long IdExecutableTask { get; set; }

        /// <summary>
        /// Executable task name.
        /// </summary>
        [DataMember]
        public string ExecutableTaskName { get; set; }

        /// <summary>
        /// Site id.
        /// </summary>
        [DataMember]
        public long IdSite { get; set; }

        /// <summary>
        /// Items.
        /// </summary>
        [DataMember]
        public List<ExecutableTaskSettingItem> Items { get; set; }

        /// <summary>
        /// Clone the struct.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The copy starts sharing the Items list; the next two lines give it its own list so
            // edits to the clone's items leave the original untouched.
            var item = (ExecutableTaskSetting)MemberwiseClone();
            item.Items = new List<ExecutableTaskSettingItem>();
            // Throws NullReferenceException when Items is null, as on a default-constructed
            // struct.
            Items.ForEach(i => item.Items.Add((ExecutableTaskSettingItem)i.Clone()));
            return item;
        }
    }

    /// <summary>
    /// Executable task setting details.
    /// </summary>
    public class ExecutableTaskSettingItem 
    {
        private string _name;   //Name.
        private string _setting;    //Setting.
        /// <summary>
        /// Backing field for Reserved01; the class has no DataContract attribute, so the DataMember
        /// marks on its properties apply only when the type is serialized under another contract.
        /// </summary>
        private string _reserved01; //Node "Reserved1" from xml data, it can be used for extend.

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExecutableTaskSettingItem()
        {

        }

        /// <summary>
        /// Name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get
            {
                return _name; ;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        ///  Setting.
        /// </summary>
        [DataMember]
        public string Setting
        {
            get
            {
                return _setting;
            }
            set
            {
                _setting = value;
            }
        }

        /// <summary>
        /// Node "Reserved01" from xml data, it can be used for extend.
        /// </summary>
        [DataMember]
        public string Reserved01
        {
            get
            {
                return _reserved01;
            }
            set
            {
                _reserved01 = value;
            }
        }

        /// <summary>
        /// Clone the struct.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Shallow copy; the three string fields are immutable, so this is a full independent
            // copy.
            return MemberwiseClone();
        }
    }
}
