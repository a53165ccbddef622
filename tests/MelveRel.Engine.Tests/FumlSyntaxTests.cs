/*
 * Checks the fUML syntax model's bookkeeping. Adding an element to its owner fills back-references
 * and qualified names. A generalization makes the superclass's non-private members visible in the
 * subclass.
 */
using Fuml.Syntax.Classification;
using Fuml.Syntax.Packages;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.Syntax.StructuredClassifiers;
using Xunit;

namespace MelveRel.Engine.Tests
{
    public class FumlSyntaxTests
    {
        [Fact]
        public void Packaged_elements_get_qualified_names_and_literals_their_enumeration()
        {
            var package = new Package();
            package.setName("UML");
            var kind = new Enumeration();
            kind.setName("Kind");
            package.addPackagedElement(kind);
            var literal = new EnumerationLiteral();
            literal.setName("initial");

            kind.addOwnedLiteral(literal);

            // Qualified names join owner names with ::, so UML, Kind and initial give
            // UML::Kind::initial, and the literal points back to Kind both as enumeration and as
            // classifier.
            Assert.Equal("UML::Kind", kind.qualifiedName);
            Assert.Equal("UML::Kind::initial", literal.qualifiedName);
            Assert.Same(kind, literal.enumeration);
            Assert.Same(kind, literal.classifier);
            Assert.Same(package, kind.package_);
        }

        [Fact]
        public void A_subclass_inherits_the_non_private_members_of_its_superclass()
        {
            var vehicle = new Class_();
            var speed = new Property();
            speed.setName("speed");
            var secret = new Property();
            secret.setName("secret");
            secret.setVisibility(global::Fuml.Syntax.CommonStructure.VisibilityKind.private_);
            vehicle.addOwnedAttribute(speed);
            vehicle.addOwnedAttribute(secret);
            var car = new Class_();

            // After the generalization only speed becomes a member of car, because secret is
            // private, and speed still belongs to vehicle as its class.
            car.addSuperClass(vehicle);

            Assert.Contains(speed, car.member);
            Assert.DoesNotContain(secret, car.member);
            Assert.Contains(vehicle, car.general);
            Assert.Same(vehicle, speed.class_);
        }
    }
}
