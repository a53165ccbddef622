/*
 * A redefinable element with one nullable back-reference to its use case, set by setUseCase.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;
namespace GARVELIO.MelveRel.UMLSyntax.UseCases;

public class ExtensionPoint : GARVELIO.MelveRel.UMLSyntax.Classification.RedefinableElement
{
    public UseCase? useCase = null;

    public void setUseCase(UseCase use)
    {
        useCase = use;
    }
}
