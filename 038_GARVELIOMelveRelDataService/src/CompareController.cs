/*
 * Keeps one shared object holding settable compare, property-compare, tree-compare and
 * merge-property operation objects, so callers assign them once and read them anywhere through
 * Instance().
 */
using GARVELIO.MelveRel.Interface.Compare;
using GARVELIO.MelveRel.Interface.ProjectMerge;

namespace GARVELIO.MelveRel.DataService
{
    public class CompareController
    {
        static CompareController _instance;

        /// <summary>
        /// Being private, this constructor leaves Instance() as the only way to get an object.
        /// </summary>
        CompareController()
        {
        }

        public static CompareController Instance()
        {
            // The object is created on the first call, and every later call returns that same
            // object.
            if (_instance == null)
            {
                _instance = new CompareController();
            }

            return _instance;
        }

        /// <summary>
        /// All four properties stay null until some caller assigns them.
        /// </summary>
        public ICompareOperate CompareOperate { get; set; }
        public ICompareProperty ComparePropertyOperate { get; set; }
        public ICompareTree CompareTreeOperate { get; set; } = null;
        public IMergeProperty MergePropertyOperate { get; set; } = null;
    }
}
