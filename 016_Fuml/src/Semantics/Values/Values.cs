using System.Globalization;
using Fuml.Semantics.StructuredClassifiers;
using Fuml.Syntax.Classification;
using Fuml.UMLPrimitiveTypes;

namespace Fuml.Semantics.Values
{
    /// <summary>A value at run time (fUML Values::Value).</summary>
    public abstract class Value
    {
        /// <summary>Whether <paramref name="otherValue"/> is the same value.</summary>
        public abstract bool equals(Value otherValue);

        /// <summary>A new value equal to this one; objects are referenced, not copied.</summary>
        public abstract Value copy();

        /// <summary>The plain CLR value (int, double, string, bool ...), or the value itself.</summary>
        public virtual object ToObject() => this;
    }

    /// <summary>An ordered list of values; positions given to addValue are 0-based.</summary>
    public class ValueList : List<Value>
    {
        public Value getValue(int i) => this[i];

        public void addValue(Value value) => Add(value);

        public void addValue(int index, Value value) => Insert(index, value);
    }
}

namespace Fuml.Semantics.SimpleClassifiers
{
    using Fuml.Semantics.Values;

    public abstract class PrimitiveValue : Value
    {
        public Fuml.Syntax.SimpleClassifiers.PrimitiveType type = null;

        public override bool equals(Value otherValue) => otherValue != null && otherValue.GetType() == GetType() && Equals(ToObject(), otherValue.ToObject());

        public override Value copy() => (Value)MemberwiseClone();

        public override string ToString() => Convert.ToString(ToObject(), CultureInfo.InvariantCulture);
    }

    public class IntegerValue : PrimitiveValue
    {
        public int value = 0;

        public override object ToObject() => value;
    }

    public class RealValue : PrimitiveValue
    {
        public double value = 0;

        public override object ToObject() => value;
    }

    public class StringValue : PrimitiveValue
    {
        public string value = "";

        public override object ToObject() => value;
    }

    public class BooleanValue : PrimitiveValue
    {
        public bool value = false;

        public override object ToObject() => value;
    }

    public class UnlimitedNaturalValue : PrimitiveValue
    {
        public UnlimitedNatural value = new UnlimitedNatural(0);

        public override object ToObject() => value.naturalValue;

        public override bool equals(Value otherValue) => otherValue is UnlimitedNaturalValue u && u.value.naturalValue == value.naturalValue;
    }

    /// <summary>The values of one structural feature of a structured value, and its insertion position.</summary>
    public class FeatureValue
    {
        public StructuralFeature feature = null;
        public ValueList values = new ValueList();
        public int position = 0;
    }

    /// <summary>A value with feature values (objects, data values, signal instances, links).</summary>
    public abstract class StructuredValue : Value
    {
        public abstract FeatureValue getFeatureValue(StructuralFeature feature);

        /// <summary>Replaces the values of <paramref name="feature"/>.</summary>
        public abstract void setFeatureValue(StructuralFeature feature, ValueList values, int position);
    }

    /// <summary>A structured value that keeps its feature values itself.</summary>
    public abstract class CompoundValue : StructuredValue
    {
        public List<FeatureValue> featureValues = new List<FeatureValue>();

        public override FeatureValue getFeatureValue(StructuralFeature feature)
        {
            var featureValue = featureValues.Find(f => f.feature == feature);
            if (featureValue == null)
            {
                featureValue = new FeatureValue { feature = feature };
                featureValues.Add(featureValue);
            }
            return featureValue;
        }

        public override void setFeatureValue(StructuralFeature feature, ValueList values, int position)
        {
            var featureValue = getFeatureValue(feature);
            featureValue.values = values ?? new ValueList();
            featureValue.position = position;
        }

        public override bool equals(Value otherValue)
        {
            if (!(otherValue is CompoundValue other) || other.GetType() != GetType() || other.featureValues.Count != featureValues.Count)
                return false;
            foreach (var fv in featureValues)
            {
                var ofv = other.featureValues.Find(f => f.feature == fv.feature);
                if (ofv == null || ofv.values.Count != fv.values.Count)
                    return false;
                for (int i = 0; i < fv.values.Count; i++)
                    if (!fv.values[i].equals(ofv.values[i]))
                        return false;
            }
            return true;
        }

        protected void copyFeatureValuesTo(CompoundValue copy)
        {
            copy.featureValues = featureValues.Select(f => new FeatureValue
            {
                feature = f.feature,
                position = f.position,
                values = CopyList(f.values)
            }).ToList();
        }

        private static ValueList CopyList(ValueList values)
        {
            var list = new ValueList();
            list.AddRange(values.Select(v => v.copy()));
            return list;
        }
    }

    /// <summary>An instance of a signal; its features are the signal's attributes.</summary>
    public class SignalInstance : CompoundValue
    {
        public Fuml.Syntax.SimpleClassifiers.Signal type = null;

        public override Value copy()
        {
            var copy = new SignalInstance { type = type };
            copyFeatureValuesTo(copy);
            return copy;
        }
    }

    /// <summary>An instance of a data type.</summary>
    public class DataValue : CompoundValue
    {
        public Fuml.Syntax.SimpleClassifiers.DataType type = null;

        public override Value copy()
        {
            var copy = new DataValue { type = type };
            copyFeatureValuesTo(copy);
            return copy;
        }
    }
}

namespace Fuml.Semantics.StructuredClassifiers
{
    using Fuml.Semantics.Loci;
    using Fuml.Semantics.SimpleClassifiers;
    using Fuml.Semantics.Values;

    /// <summary>A value that lives at a locus (an object or a link) until it is destroyed.</summary>
    public abstract class ExtensionalValue : CompoundValue
    {
        public Locus locus = null;

        public virtual void destroy()
        {
            locus?.remove(this);
        }
    }

    /// <summary>An instance of classes.</summary>
    public class Object_ : ExtensionalValue
    {
        public List<Fuml.Syntax.StructuredClassifiers.Class_> types = new List<Fuml.Syntax.StructuredClassifiers.Class_>();

        public override bool equals(Value otherValue) => ReferenceEquals(this, otherValue) || (otherValue is Reference r && r.referent == this);

        public override Value copy()
        {
            var copy = new Object_ { types = new List<Fuml.Syntax.StructuredClassifiers.Class_>(types) };
            copyFeatureValuesTo(copy);
            return copy;
        }
    }

    /// <summary>An instance of an association, its ends being its features.</summary>
    public class Link : ExtensionalValue
    {
        public Fuml.Syntax.StructuredClassifiers.Association type = null;

        /// <summary>Puts the link at <paramref name="locus"/>.</summary>
        public void addTo(Locus locus)
        {
            locus.add(this);
        }

        public override Value copy()
        {
            var copy = new Link { type = type };
            copyFeatureValuesTo(copy);
            return copy;
        }
    }

    /// <summary>A reference to an object: reads and writes go to the object.</summary>
    public class Reference : StructuredValue
    {
        public Object_ referent = null;

        public override FeatureValue getFeatureValue(StructuralFeature feature) => referent.getFeatureValue(feature);

        public override void setFeatureValue(StructuralFeature feature, ValueList values, int position) => referent.setFeatureValue(feature, values, position);

        public override bool equals(Value otherValue) => otherValue is Reference r ? r.referent == referent : otherValue == referent;

        public override Value copy() => new Reference { referent = referent };
    }
}
