/*
 * Holds the list of PerspectiveItem entries and looks one up by its ProjectPerspective value.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 项⽬分类管理模式
    /// </summary>

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(PerspectiveMode))]
    public sealed class PerspectiveMode
    {
        #region 

        [Key(0)]
        public List<PerspectiveItem> ProjectPerspectiveItems { get; set; }


        public PerspectiveMode()
        {
            ProjectPerspectiveItems = new List<PerspectiveItem>();
        }

        public PerspectiveItem this[ProjectPerspective key]
        {
            get
            {
                // Returns the first match in list order, so a later item with the same value is
                // never reached. No match gives null, and a null item in the list throws
                // NullReferenceException here.
                return ProjectPerspectiveItems.FirstOrDefault(o => o.ProjectPerspective == key);
            }
        }
        #endregion
    }
}
