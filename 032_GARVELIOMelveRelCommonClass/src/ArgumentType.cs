using System;

namespace GARVELIO.MelveRel.CommonClass;

/// <summary>
/// Serializable with explicit values; renumbering would change the meaning of stored values.
/// </summary>
[Serializable]
public enum ArgumentType
{
	lookupExpressionSpecification = 0,
	lambdaExpressionSpecification = 1,
	booleanExpressionSpecification = 2,
	stringExpressionSpecification = 3,
	collectionExpressionSpecification = 4
}
