/*
 * Holds one project's state in serializable form: key, kind and service node, plus business models
 * and image bytes, each keyed by string.
 */
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;

namespace MelveRel.Collaboration.Impl
{
    [Serializable()]
    public sealed class _ProjectInstance
    {
        /// <summary>
        /// Both dictionaries start empty, so entries can be added without null checks.
        /// </summary>
        public _ProjectInstance()
        {
            ProjectBusiness = new Dictionary<string, BusinessModel>();
            ProjectImages = new Dictionary<string, byte[]>();
        }
        public string Key { get; set; }
        public string Kind { get; set; }
        public ProjectServiceNode ProjectService { get; set; }
        public Dictionary<string,BusinessModel> ProjectBusiness { get; set; }
        public Dictionary<string, byte[]> ProjectImages { get; set; }
    }
}
