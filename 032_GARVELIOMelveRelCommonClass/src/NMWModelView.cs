using MelveRel.Modelib.Common;
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// DataModels has no initialiser, so it is null until assigned.
    /// </summary>
    [Serializable]
    public class ModelView
    {
        public List<DataModel> DataModels { get; set; }
    }
    /// <summary>
    /// qualeraData and its DataModels are public fields that start as empty, non-null objects.
    /// Newtonsoft.Json serialises public fields by default.
    /// </summary>
    public class BatchView
    {
        public string documentId { get; set; }
        public string uuid { get; set; }
        public QualeraData qualeraData = new QualeraData();
    }
    public class QualeraData
    {
        public List<DataModel> DataModels = new List<DataModel>();
    }
}
