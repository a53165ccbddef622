/*
 * A serializable data holder for one process guide entry, pairing id, caption and icon strings and
 * a Pid string with a SerializableMapsetModel.
 */
using System;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    [Serializable]
    public class ProcessGuiderItem
    {
        #region PublicProperty
        public String ItemId
        { get; set; }

        public String Caption
        { get; set; }

        public String Icon
        { get; set; }

        public String Pid
        { get; set; }

        public SerializableMapsetModel SerializableMapSetModel
        { get; set; }
        #endregion
    }
}
