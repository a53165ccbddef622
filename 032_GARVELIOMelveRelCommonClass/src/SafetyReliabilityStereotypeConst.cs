/*
 * Holds safety and reliability stereotype names as compile-time constants: two item kinds, a risk
 * reference and mitigation pair, and a set of relation names whose values all end in Relation.
 * Const values are copied into each referencing assembly at compile time, so changing a value here
 * only reaches callers once they are recompiled.
 */
namespace GARVELIO.MelveRel.CommonClass
{
	public class SafetyReliabilityStereotypeConst
	{

		public const string FMEAItem = "FMEAItem";

		public const string SafetyAnalysisItem = "SafetyAnalysisItem";

		public const string ItemRelation = "ItemRelation";

		public const string RiskReference = "RiskReference";

		public const string RiskMitigation = "RiskMitigation";

		public const string SubsystemRelation = "SubsystemRelation";

		public const string FailureModeRelation = "FailureModeRelation";

		public const string CauseOfFailureRelation = "CauseOfFailureRelation";

		public const string LocalEffectOfFailureRelation = "LocalEffectOfFailureRelation";

		public const string FinalEffectOfFailureRelation = "FinalEffectOfFailureRelation";

		public const string PreventionControlRelation = "PreventionControlRelation";

		public const string DetectionControlRelation = "DetectionControlRelation";

		public const string MitigationRelation = "MitigationRelation";

		public const string HarmRelation = "HarmRelation";

		public const string HazardRelation = "HazardRelation";

		public const string HazardousSituationRelation = "HazardousSituationRelation";

		public const string SequenceOfEventRelation = "SequenceOfEventRelation";
	}

}
