/*
 * Declares Actor as a BehavioredClassifier that adds no members of its own.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
namespace GARVELIO.MelveRel.UMLSyntax.UseCases;

public class Actor:BehavioredClassifier
{
    
}
