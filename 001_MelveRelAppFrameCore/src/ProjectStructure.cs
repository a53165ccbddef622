using MelveRel.AppFrame.Interface;

using System.Collections.Generic;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// Which schema origins (SchemaOrigin values, as stored in SchemaDataItem.Origin) a project of
    /// each perspective may use. UML, the program's own schemas, enumerations and the schemas of
    /// extension projects are open to every perspective; the profiles are added per perspective.
    /// </summary>
    public sealed class ProjectStructure
    {
        private static ProjectStructure _inst;

        private readonly Dictionary<ProjectPerspective, SchemaOrigin[]> ranges;

        private ProjectStructure()
        {
            SchemaOrigin[] common = { SchemaOrigin.UML, SchemaOrigin.MelveRel, SchemaOrigin.Enum, SchemaOrigin.Extra };
            ranges = new Dictionary<ProjectPerspective, SchemaOrigin[]>
            {
                [ProjectPerspective.UML] = common,
                [ProjectPerspective.SysML] = With(common, SchemaOrigin.SysML),
                [ProjectPerspective.SRA] = With(common, SchemaOrigin.SysML),
                [ProjectPerspective.DoDAF] = With(common, SchemaOrigin.SysML, SchemaOrigin.UPDM, SchemaOrigin.SoaML),
                [ProjectPerspective.MODAF] = With(common, SchemaOrigin.SysML, SchemaOrigin.UPDM, SchemaOrigin.SoaML),
                [ProjectPerspective.NAF] = With(common, SchemaOrigin.SysML, SchemaOrigin.UPDM, SchemaOrigin.SoaML),
                [ProjectPerspective.UAF] = With(common, SchemaOrigin.SysML, SchemaOrigin.UAF),
                [ProjectPerspective.UAF_Lite] = With(common, SchemaOrigin.SysML, SchemaOrigin.UAF),
                [ProjectPerspective.Extension] = With(common, SchemaOrigin.SysML, SchemaOrigin.UPDM, SchemaOrigin.SoaML, SchemaOrigin.UAF),
            };
        }

        public static ProjectStructure Instance()
        {
            if (_inst == null)
            {
                _inst = new ProjectStructure();
            }
            return _inst;
        }

        /// <summary>
        /// A new list on each call; a perspective without an entry gets the common origins.
        /// </summary>
        public List<int> GetSchemaRange(ProjectPerspective perspective)
        {
            if (!ranges.TryGetValue(perspective, out SchemaOrigin[] origins))
            {
                origins = ranges[ProjectPerspective.UML];
            }
            List<int> result = new List<int>();
            foreach (var origin in origins)
            {
                result.Add((int)origin);
            }
            return result;
        }

        private static SchemaOrigin[] With(SchemaOrigin[] common, params SchemaOrigin[] more)
        {
            SchemaOrigin[] result = new SchemaOrigin[common.Length + more.Length];
            common.CopyTo(result, 0);
            more.CopyTo(result, common.Length);
            return result;
        }
    }
}
