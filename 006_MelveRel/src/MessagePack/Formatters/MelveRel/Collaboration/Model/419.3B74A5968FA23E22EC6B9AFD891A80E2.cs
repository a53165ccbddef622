/*
 * Converts PendingDataView to and from a fourteen-element MessagePack array: the ProjectId string
 * followed by thirteen collections grouped by kind of change. Each collection goes to the
 * formatter that options.Resolver gives for its exact type. This resolver supplies the Dictionary
 * and List formatters for the collection shapes it lists. The element types BusinessModel,
 * DataItem, DataRelation and MapSetModel, and List<string>, are not in its lookup table and must
 * be served by another resolver in options. Serialize and Deserialize share the index order.
 */
using MessagePack;

#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

namespace MessagePack.Formatters.MelveRel.Collaboration.Model
{
    using System.Buffers;
    using MessagePack;


    internal sealed class PendingDataViewFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.PendingDataView>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.PendingDataView value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null becomes nil.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            // The resolver is fetched once, but each collection type below still costs one lookup
            // per call.
            var formatterResolver = options.Resolver;
            // Fourteen values follow; because most of them are nested collections, a wrong count
            // would misplace large parts of the stream.
            writer.WriteArrayHeader(14);
            // ProjectId leads, at index 0.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            // Dictionary<string, BusinessModel> is key 1 in this resolver, a DictionaryFormatter
            // that in turn needs a BusinessModel formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::MelveRel.AppFrame.Interface.BusinessModel>>().Serialize(ref writer, value.AddBussinessModels, options);
            // Add and Modify use the same dictionary type but stay separate elements, at indices 1
            // and 2.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::MelveRel.AppFrame.Interface.BusinessModel>>().Serialize(ref writer, value.ModifyBussinessModels, options);
            // DeleteBussinessModels is a List<string>, not a dictionary, so this element holds
            // only strings, not models.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.DeleteBussinessModels, options);
            // The three DataItem groups, at indices 4 to 6, share one dictionary type, key 2 in
            // this resolver, which maps a string to a list of DataItem.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>>().Serialize(ref writer, value.AddDataItems, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>>().Serialize(ref writer, value.ModifyDataItems, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>>().Serialize(ref writer, value.DeleteDataItems, options);
            // Relations have only Add and Delete groups, at indices 7 and 8; there is no Modify
            // element for them.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataRelation>>>().Serialize(ref writer, value.AddRelations, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataRelation>>>().Serialize(ref writer, value.DeleteRelations, options);
            // The MapSetModel groups take indices 9 to 11, in Add, Modify, Delete order.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>>().Serialize(ref writer, value.AddMapsetModels, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>>().Serialize(ref writer, value.ModifyMapsetModels, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>>().Serialize(ref writer, value.DeleteMapsetModels, options);
            // The two image dictionaries map strings to byte arrays, key 0 in this resolver, and
            // close the array at indices 12 and 13.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, byte[]>>().Serialize(ref writer, value.ModifyProjectImages, options);
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, byte[]>>().Serialize(ref writer, value.DeleteProjectImages, options);
        }

        public global::MelveRel.Collaboration.Model.PendingDataView Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Nil yields a null view.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts one depth level for the view against the limit in options.Security; the
            // formatters for the nested collections run beneath this level.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Every collection starts at its constructor value; a header of 4 sets only ProjectId
            // and the three business-model groups.
            var ____result = new global::MelveRel.Collaboration.Model.PendingDataView();

            // Bounded by the data's count, with each index selecting one collection.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        // ProjectId is the only plain string, at index 0.
                        ____result.ProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        // A nil element gives a null dictionary, not an empty one.
                        ____result.AddBussinessModels = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::MelveRel.AppFrame.Interface.BusinessModel>>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.ModifyBussinessModels = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::MelveRel.AppFrame.Interface.BusinessModel>>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        // Read with the List<string> formatter from options.Resolver, as it was
                        // written.
                        ____result.DeleteBussinessModels = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        // Indices 4 to 6 use the same dictionary formatter and differ only in
                        // which member receives the result.
                        ____result.AddDataItems = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.ModifyDataItems = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.DeleteDataItems = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        // Indices 7 and 8 are the relation groups; index 9 follows straight after,
                        // as in Serialize.
                        ____result.AddRelations = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataRelation>>>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        ____result.DeleteRelations = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataRelation>>>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        // The MapSetModel groups fill indices 9 to 11.
                        ____result.AddMapsetModels = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.ModifyMapsetModels = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.DeleteMapsetModels = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>>().Deserialize(ref reader, options);
                        break;
                    case 12:
                        // The image dictionaries, byte arrays included, are read at indices 12 and
                        // 13.
                        ____result.ModifyProjectImages = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, byte[]>>().Deserialize(ref reader, options);
                        break;
                    case 13:
                        ____result.DeleteProjectImages = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.Dictionary<string, byte[]>>().Deserialize(ref reader, options);
                        break;
                    // Indices from 14 on are skipped, each as a whole element however deeply it is
                    // nested.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores reader.Depth before returning the view.
            reader.Depth--;
            return ____result;
        }
    }

}
