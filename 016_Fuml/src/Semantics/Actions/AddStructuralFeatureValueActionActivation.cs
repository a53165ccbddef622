using MelveRel.Engine.SchedulingEngine.DC;
using Fuml.Semantics.Loci;
using Fuml.Semantics.StructuredClassifiers;
using Fuml.Semantics.SimpleClassifiers;
using Fuml.Semantics.Values;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Classification;
using Fuml.Syntax.StructuredClassifiers;

namespace Fuml.Semantics.Actions;


	public class AddStructuralFeatureValueActionActivation:WriteStructuralFeatureActionActivation
	{
		public override void DoAction()
		{
			// Only the first value on the object pin is used, but every value on the value pin is
			// taken and all of them go into the new link's feature value.
			var action = (AddStructuralFeatureValueAction)node;
			var structuralFeature = action.structuralFeature;
			var _object = action.@object;
			var value = action.value;
			var association = getAssociation(structuralFeature);

			var object_ = takeTokens(_object).getValue(0);
			var values = takeTokens(value);
			var value_ = values.getValue(0);

			// Position 0 means no insertion point was given, and the value is appended.
			var position = 0;
			if (null!=action.insertAt)
			{
				var insertAt = takeTokens(action.insertAt).getValue(0);
				UnlimitedNaturalValue unaturalValue=(UnlimitedNaturalValue)insertAt;
				position = unaturalValue.value.naturalValue;
			}

			if (association != null)
			{
				var links = this.getMatchingLinks(association, structuralFeature, object_);
				var oppositeEnd = this.getOppositeEnd(association, structuralFeature);
				var oppositePosition = 0;

				// If the opposite feature has a multiplicity of at most 1, then there
				// will not be an insertion position.
				if (oppositeEnd.multiplicityElement.isOrdered)
				{
					// Places the new link after every existing link on the opposite end. With 2
					// such links, oppositePosition is 3.
					oppositePosition = this.getMatchingLinks(association, oppositeEnd, value_).Count + 1;
				}

				if (action.isReplaceAll) // Replace all.
				{
					for (var _i = 0; _i < links.Count; _i++)
					{
						var link = links.getValue(_i);

						// Assumption: link is destroyed immediately (alternative is that if
						// it has identities, it is just passivated).
						link.destroy();
					}
				}
				else if (structuralFeature.multiplicityElement.isUnique)
				{
					// The new value is unique.  If another value of the structural feature
					// equals the new value, then move its position in the same link.
					
					int i1 = 1;
					var done = false;
					// i1 is 1-based, and only the first link holding an equal value is removed.
					while (!done && !(i1 > links.Count))
					{
						var link = links.getValue(i1-1);
						var featureValue = link.getFeatureValue(structuralFeature);
						if (featureValue.values.getValue(0).equals(value_))
						{
							oppositePosition = link.getFeatureValue(oppositeEnd).position; // Preserve the insertion position of
							link.destroy(); // the opposite end.
							done = true;
						}

						i1++;
					}
				}

				// The new link is built only after the replaced or duplicate links are destroyed.
				var link2 = new Link();
				link2.type = association;
				link2.setFeatureValue(structuralFeature, values, position);
				
				var values2 = new ValueList();
				values2.addValue(object_);
				link2.setFeatureValue(oppositeEnd, values2, oppositePosition);
				
				link2.addTo(this.getExecutionLocus());
			}
			else if (object_ is StructuredValue)
			{
				// Anything other than a Reference is replaced by copy() before the write, and the
				// result pin gets that value.
				if (!(object_ is Reference))
					object_ = object_.copy();
				
				var structuredValue = (StructuredValue)object_;
		
				if (action.isReplaceAll) // Replace all.
					structuredValue.setFeatureValue(structuralFeature, values, 0);
				else
				{
					var featureValue = structuredValue.getFeatureValue(structuralFeature);
					// With an empty feature this is skipped, so position stays 0 and the value is
					// appended.
					if (featureValue.values.Count > 0 && position == 0)
						position = ((ChoiceStrategy)this.getExecutionLocus().factory.getStrategy("choice")).choose(featureValue.values.Count); // May be 0.

					// Remove duplicates, if necessary.
					if (structuralFeature.multiplicityElement.isUnique)
					{
						// The new value is unique.  If another value of the structural feature
						// equals the new value, then remove it.
						var currentPosition = this.position(value_, featureValue.values, 1);
						// position() is 1-based and returns 0 when the value is absent, hence the
						// -1.
						if (currentPosition > 0)
			                featureValue.values.RemoveAt(currentPosition - 1);
					}

					// Insert the new value.
					if (position <= 0)
						featureValue.values.addValue(value_);
					else
						featureValue.values.addValue(position - 1, value_);
				}
			}
			// Else do nothing.

			// Write to the output pin.
			if (action.result != null)
				putToken(action.result, object_);
			
			// The data store is updated only for Property features and only when the activity has
			// an execute context. It receives value_, the first value only.
			var feature=action.structuralFeature as Property;
			if (feature is not null&&node.activity?.ExecuteContext is not null)
				DataCenter.Instance.UpdateDataByParameterId(node.activity.ExecuteContext.InstanceId,feature.getXmiId(),"All",GetDataValue(value_));
			
		}

		/// <summary>
		/// Maps primitive values to their CLR values. Any other value becomes its ToString() text,
		/// and null becomes an empty string.
		/// </summary>
		private object GetDataValue(Value value)
		{
			return value switch
			{
				StringValue e => e.value,
				IntegerValue e => e.value,
				BooleanValue e => e.value,
				RealValue e => e.value,
				UnlimitedNaturalValue e => e.value,
				_ => value?.ToString() ?? string.Empty,
			};
		}
	}
