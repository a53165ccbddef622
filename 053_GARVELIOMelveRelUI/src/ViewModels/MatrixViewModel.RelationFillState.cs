/*
 * Groups three bool flags, four lists and one property accessor into a private mutable struct with
 * public fields and no behaviour of its own.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataAccess;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class MatrixViewModel
    {
        /// <summary>
        /// Relationfill 的填充状态：要查的关系、属性、元链及其开关，和填出的关联关系
        /// </summary>
        private struct RelationFillState
        {
            public bool existRelation;
            public bool existProperty;
            public bool existMetaChain;
            public List<DataItem> items;
            public List<RelationLineItem> relations;
            public List<RelationLineItem> properties;
            public List<RelationLineItem> metaChainProperties;
            /// <summary>
            /// Because RelationFillState is a struct, copying it copies only the list references,
            /// so copies share this list and the others while each copy gets its own bool flags.
            /// </summary>
            public List<DataRelation> dataRelations;
            public IDataPropertyAccess dataPropertyAccess;
        }
    }
}
