/*
 * Parses SCXML documents into the engine's object model (documents, states, parallels, finals,
 * transitions and executable actions) by walking an XmlReader forward. A public Read overload
 * picks the source, which is a URI, a file path, a stream or a StreamReader. ReadInternal then
 * sets up a path resolver and an XmlReader, and ReadDocument finds the root scxml element and
 * hands it to ReadSCXML. From there, one private method per element type reads its attributes and
 * loops over its children, giving each recognised child a sub-reader bounded to that element and
 * skipping everything else. States that name another document through src are read as separate
 * documents and grafted into the current tree, and every finished model passes through
 * ModelUpdater before it is returned.
 */
using MelveRel.Engine.Scxml2.Env;
using MelveRel.Engine.Scxml2.Model;
using Parallel = MelveRel.Engine.Scxml2.Model.Parallel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MelveRel.Engine.Scxml2.IO
{
    using Invoke = MelveRel.Engine.Scxml2.Model.Invoke;

    /// <summary>
    /// Holds only static methods and a private constructor. Callers use the static Read overloads,
    /// and each call builds a fresh SCXML model, so no parsing state is kept between calls.
    /// </summary>
    [Serializable()]
    public class SCXMLReader
    {

        #region Reader Configuration

        /// <summary>
        /// Options carried through one read: how relative src paths resolve, which custom action
        /// elements are recognised, and which outer document receives targets found in included
        /// files. The same instance is passed down the whole recursive descent, and ReadInternal
        /// may modify it.
        /// </summary>
        [Serializable()]
        public class ScConfiguration
        {

            public ScConfiguration()
            {

            }

            /// <summary>
            /// Copies each option by reference, so the copy and the original share the same
            /// CustomActions list and resolver objects. A null argument yields an all-default
            /// configuration. ReadState and ReadParallel use this to change the resolver and Parent
            /// for an included file without altering the outer read's configuration.
            /// </summary>
            public ScConfiguration(ScConfiguration configuration)
            {
                if (configuration != null)
                {
                    PathResolver = configuration.PathResolver;
                    CustomActions = configuration.CustomActions;
                    IsSilent = configuration.IsSilent;
                    IsStrict = configuration.IsStrict;
                    Parent = configuration.Parent;
                }
            }

            /// <summary>
            /// Turns a relative src into a full path and produces a resolver for an included file.
            /// When it is null at the start of a read, ReadInternal fills it from the URL or file
            /// path being read.
            /// </summary>
            public IPathResolver PathResolver { get; set; }

            /// <summary>
            /// Extra action elements to recognise inside executable content. ReadExecutableContext
            /// matches a foreign-namespace element against these by namespace URI and local name,
            /// taking the first match.
            /// </summary>
            public List<CustomScAction> CustomActions { get; set; }

            public bool IsSilent { get; set; }

            public bool IsStrict { get; set; }

            /// <summary>
            /// The outermost SCXML when an included document is being read. Every state, parallel
            /// and final created in that document is also registered as a target here, so the outer
            /// model can find them by id.
            /// </summary>
            public SCXML Parent { get; set; }

        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Read SCXML by local path
        /// </summary>
        public static SCXML Read(string scxmlPath)
        {
            // Uses a fresh default configuration, so ReadInternal derives the resolver from this
            // path.
            return Read(scxmlPath, new ScConfiguration());
        }

        /// <summary>
        /// Read SCXML by stream
        /// </summary>
        public static SCXML Read(Stream stream)
        {
            return Read(stream, new ScConfiguration());
        }

        /// <summary>
        /// Read SCXML by URL
        /// </summary>
        public static SCXML Read(Uri scxmlURL)
        {
            return Read(scxmlURL, new ScConfiguration());
        }

        /// <summary>
        /// A null URI throws ArgumentNullException before anything is opened. If the caller's
        /// configuration has no PathResolver, one is stored into it. ModelUpdater.UpdateSCXML runs
        /// on a non-null result before it is returned.
        /// </summary>
        public static SCXML Read(Uri scxmlURL, ScConfiguration configuration)
        {
            if (scxmlURL == null) throw new ArgumentNullException(ERR_NULL_URL);
            SCXML scxml = ReadInternal(configuration, scxmlURL, null, null);
            if (scxml != null) ModelUpdater.UpdateSCXML(scxml);
            return scxml;
        }

        /// <summary>
        /// A null or empty path throws ArgumentNullException. The path may be relative:
        /// ReadInternal and GetReader both make it absolute with FileInfo.FullName before building
        /// a file URI from it.
        /// </summary>
        public static SCXML Read(string scxmlPath, ScConfiguration configuration)
        {
            if (string.IsNullOrEmpty(scxmlPath)) throw new ArgumentNullException(ERR_NULL_PATH);
            SCXML scxml = ReadInternal(configuration, null, scxmlPath, null);
            if (scxml != null) ModelUpdater.UpdateSCXML(scxml);
            return scxml;
        }

        /// <summary>
        /// Requires a stream that reports a positive Length, so an empty stream, or one that cannot
        /// report its Length, fails here. The stream is wrapped in a StreamReader whose using block
        /// disposes it, and the underlying stream with it, once the model is built. Passing
        /// string.Empty as the path makes ReadInternal skip resolver setup and makes GetReader fall
        /// through to the reader branch. Relative src attributes therefore resolve only if the
        /// configuration already carries a resolver.
        /// </summary>
        public static SCXML Read(Stream stream, ScConfiguration configuration)
        {
            if (stream.Length <= 0) throw new ArgumentException("Stream is null");
            using (StreamReader scxmlReader = new StreamReader(stream))
            {
                SCXML scxml = ReadInternal(configuration, null, string.Empty, scxmlReader);
                if (scxml != null) ModelUpdater.UpdateSCXML(scxml);
                return scxml;
            }
        }

        /// <summary>
        /// Reads from an already open StreamReader that the caller keeps. No resolver is derived,
        /// so any PathResolver must come with the configuration.
        /// </summary>
        public static SCXML Read(StreamReader scxmlReader, ScConfiguration configuration)
        {
            if (scxmlReader == null) throw new ArgumentNullException(ERR_NULL_URL);
            SCXML scxml = ReadInternal(configuration, null, null, scxmlReader);
            if (scxml != null) ModelUpdater.UpdateSCXML(scxml);
            return scxml;
        }

        #endregion

        #region Private Read Methods

        /// <summary>
        /// Shared by every Read overload and by ReadTransitionalStateSrc for included files. The
        /// first usable source, in the order URL, path, reader, decides both the resolver and the
        /// XmlReader. ModelUpdater is not run here, so an included document is grafted in its raw
        /// form, and only the outermost public Read updates the combined model.
        /// </summary>
        private static SCXML ReadInternal(ScConfiguration configuration, Uri scxmlURL, string scxmlPath, StreamReader scxmlReader)
        {

            // An explicitly supplied resolver is kept. Otherwise one is built from the source
            // location and stored in the caller's configuration object, so later reads with that
            // same configuration reuse it.
            if (configuration.PathResolver == null)
            {
                if (scxmlURL != null)
                {
                    configuration.PathResolver = new URLResolver(scxmlURL);
                }
                else if (!string.IsNullOrEmpty(scxmlPath))
                {
                    // Example: a relative path such as sub/machine.xml becomes an absolute path
                    // under the current directory, and the resolver is built from the file URI of
                    // that absolute path.
                    string path = new FileInfo(scxmlPath).FullName;
                    configuration.PathResolver = new URLResolver(new Uri(path));
                }
            }

            XmlReader reader = GetReader(configuration, scxmlURL, scxmlPath, scxmlReader);
            return ReadDocument(reader, configuration);

        }

        /// <summary>
        /// Scans from the start of the document for the root element. It returns a model even when
        /// none is found, and in that case the model holds only the resolver, which is assigned
        /// before parsing starts.
        /// </summary>
        private static SCXML ReadDocument(XmlReader reader, ScConfiguration configuration)
        {

            SCXML scxml = new SCXML();
            scxml.PathResolver = configuration.PathResolver;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.Name;

                        // Only an element whose qualified Name is exactly scxml, in the SCXML
                        // namespace, goes to ReadSCXML. Any other element is passed over by this
                        // loop's next Read, which also walks into that element's children.
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("scxml".Equals(name))
                            {
                                ReadSCXML(reader, configuration, scxml);
                            }
                        }
                        break;
                }
            }

            // Closes the XmlReader obtained from GetReader, releasing the file or URL it opened.
            reader.Close();
            return scxml;

        }

        /// <summary>
        /// Reads the root element's attributes while the reader still sits on its start tag, then
        /// walks the children directly on the main reader. Each recognised child is parsed through
        /// a sub-reader and then skipped, and unrecognised children are skipped whole, so every
        /// element branch advances the reader. The first EndElement met at this level is the
        /// closing scxml tag, and it ends the method.
        /// </summary>
        private static void ReadSCXML(XmlReader reader, ScConfiguration configuration, SCXML scxml)
        {

            scxml.DataModeName = ReadAV(reader, "datamodel");
            scxml.ExMode = ReadAV(reader, "exmode");
            scxml.Initial = ReadAV(reader, "initial");
            scxml.Name = ReadAV(reader, "name");
            scxml.Profile = ReadAV(reader, "profile");
            // version goes through ReadRequiredAV, which returns null rather than failing when the
            // attribute is missing or blank.
            scxml.Version = ReadRequiredAV(reader, "scxml", "version");

            scxml.Namespaces = ReadNamespaces(reader);

            // Only the first top-level script becomes the global script. A later one fails the
            // guard below, falls to the ignored branch and is skipped. Example: with two script
            // children, GlobalScript holds the first one's text.
            bool readGlobalScript = false;
            // Moves off the start tag onto the first child node. For an empty root element this
            // reaches the end of the document, and the loop body never runs.
            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("state".Equals(name))
                            {
                                // The pattern used for each child: ReadSubtree gives a reader
                                // confined to this element, and its first Read lands on the
                                // child's start tag so attributes can be read. After the child
                                // parser returns, Skip moves the outer reader past the child, and
                                // the loop continues with the next sibling.
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // A null parent means top level, so ReadState adds the new state
                                // to the document's own children.
                                ReadState(subTree, configuration, scxml, null);
                                reader.Skip();
                            }
                            else if ("parallel".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadParallel(subTree, configuration, scxml, null);
                                reader.Skip();
                            }
                            else if ("final".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadFinal(subTree, configuration, scxml, null);
                                reader.Skip();
                            }
                            else if ("datamodel".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // Passes scxml with a null parent, so the data model is stored on
                                // the document rather than on a state.
                                ReadDatamodel(subTree, configuration, scxml, null);
                                reader.Skip();
                            }
                            else if ("script".Equals(name) && !readGlobalScript)
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // <scxml....><script..../> ...</scxml> 
                                ReadGlobalScript(subTree, configuration, scxml);
                                reader.Skip();
                                readGlobalScript = true;
                            }
                            else
                            {
                                // ReportIgnoredElement skips the element and all its content. An
                                // unknown SCXML element or a second script ends up here.
                                ReportIgnoredElement(reader, configuration, "scxml", nsURI, name);
                            }
                        }
                        else
                        {
                            // Elements in any other namespace are skipped the same way at this
                            // level. Custom actions are recognised only inside executable content.
                            ReportIgnoredElement(reader, configuration, "scxml", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;

                }

            }

        }

        /// <summary>
        /// Builds a State, links it into the tree, registers it as a transition target and then
        /// reads its children. The state is attached before its children are read, so nested
        /// ReadState calls receive it as their parent. parent is either null (top level), a State
        /// or a Parallel, and the last branch of the chain casts anything that is not a State to
        /// Parallel.
        /// </summary>
        private static void ReadState(XmlReader reader, ScConfiguration configuration, SCXML scxml, TransitionalState parent)
        {
            
            EnterableState state = new State();
            // The id comes from the id attribute or, if that is absent, is generated by the
            // document. An authored id that starts with the generated prefix throws
            // ModelException.
            state.Id = ReadOrGeneratedTransitionTargetId(reader, scxml, "state");
            // An initial attribute names the starting child directly. An initial child element,
            // read later, goes through SetInitial instead.
            string initialAV = ReadAV(reader, "initial");
            if (!string.IsNullOrEmpty(initialAV))
            {
                ((State)state).SetFirst(initialAV);
            }

            // A src attribute pulls content from another document. It is merged before any inline
            // children are read, so inline children are added after the included content.
            string srcAV = ReadAV(reader, "src");
            if (!string.IsNullOrEmpty(srcAV))
            {
                string path = srcAV;
                // The included document is read with a copy, so the outer configuration keeps its
                // own resolver. Parent is set only while still empty, so in a chain of includes it
                // stays the outermost document, and targets from every depth are registered there.
                ScConfiguration configurationCopy = new ScConfiguration(configuration);
                if (configurationCopy.Parent == null)
                {
                    configurationCopy.Parent = scxml;
                }
                if (configuration.PathResolver != null)
                {
                    // The current resolver turns the whole src value into a location, which
                    // ReadTransitionalStateSrc then splits at '#'. The resolver from GetResolver
                    // is the one the included document's own reads use.
                    path = configuration.PathResolver.ResolverPath(srcAV);
                    configurationCopy.PathResolver = configuration.PathResolver.GetResolver(srcAV);
                }
                ReadTransitionalStateSrc(configurationCopy, path, (TransitionalState)state);
            }

            if (parent == null)
            {
                scxml.AddChild(state);
            }
            else if (parent is State)
            {
                ((State)parent).AddChild(state);
            }
            else
            {
                ((Parallel)parent).AddChild(state);
            }

            // Every state is registered in the current document's target map so transitions can
            // find it by id. When an included file is being read, configuration.Parent is the
            // outer document and receives the state too.
            scxml.AddTarget(state);

            if (configuration.Parent != null)
            {
                configuration.Parent.AddTarget(state);
            }

            // Steps off the start tag into the content. For an empty state element the sub-reader
            // reaches its end here, and the loop never runs.
            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("transition".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ((State)state).AddTransition(ReadTransition(subTree, configuration));
                                reader.Skip();
                            }
                            else if ("state".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadState(subTree, configuration, scxml, (TransitionalState)state);
                                reader.Skip();
                            }
                            else if ("initial".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // ReadInitial calls SetInitial on this state with whatever
                                // transition the initial element holds.
                                ReadInitial(subTree, configuration, (State)state);
                                reader.Skip();
                            }
                            else if ("final".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // A final may sit directly inside a state. ReadFinal takes a State
                                // or null as its parent, so the state is cast accordingly.
                                ReadFinal(subTree, configuration, scxml, (State)state);
                                reader.Skip();
                            }
                            else if ("onentry".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadOnEntry(subTree, configuration, (State)state);
                                reader.Skip();
                            }
                            else if ("onexit".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadOnExit(subTree, configuration, (State)state);
                                reader.Skip();
                            }
                            else if ("parallel".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadParallel(subTree, configuration, scxml, (TransitionalState)state);
                                reader.Skip();
                            }
                            else if ("datamodel".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // Passes a null document, so ReadDatamodel stores the data model
                                // on this state.
                                ReadDatamodel(subTree, configuration, null, (TransitionalState)state);
                                reader.Skip();
                            }
                            else if ("invoke".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadInvoke(subTree, configuration, (TransitionalState)state);
                                reader.Skip();
                            }
                            else if ("history".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // The history is attached to this state and registered in the
                                // document's target map.
                                ReadHistory(subTree, configuration, scxml, (TransitionalState)state);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "state", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "state", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // The first EndElement reached at this level is the state's own closing
                        // tag. Every element branch above consumes its child with Skip or
                        // ReportIgnoredElement before the loop can see the child's end tag.
                        return;

                }

            }

        }

        /// <summary>
        /// Mirrors ReadState for a parallel region, with the same id, src, linking and
        /// target-registration steps. A parallel has no initial attribute here and accepts no
        /// initial or final children, so those elements fall to the ignored branch.
        /// </summary>
        private static void ReadParallel(XmlReader reader, ScConfiguration configuration, SCXML scxml, TransitionalState parent)
        {
            EnterableState parallel = new Parallel();
            parallel.Id = ReadOrGeneratedTransitionTargetId(reader, scxml, "parallel");

            string srcAV = ReadAV(reader, "src");
            if (!string.IsNullOrEmpty(srcAV))
            {
                string path = srcAV;
                ScConfiguration configurationCopy = new ScConfiguration(configuration);
                if (configurationCopy.Parent == null)
                {
                    configurationCopy.Parent = scxml;
                }
                if (configuration.PathResolver != null)
                {
                    path = configuration.PathResolver.ResolverPath(srcAV);
                    configurationCopy.PathResolver = configuration.PathResolver.GetResolver(srcAV);
                }
                // ReadTransitionalStateSrc merges included content only when it receives a State,
                // so the result of this call depends on the type of parallel.
                ReadTransitionalStateSrc(configurationCopy, path, (TransitionalState)parallel);
            }

            if (parent == null)
            {
                scxml.AddChild(parallel);
            }
            else if (parent is State)
            {
                ((State)parent).AddChild(parallel);
            }
            else
            {
                ((Parallel)parent).AddChild(parallel);
            }

            scxml.AddTarget(parallel);

            if (configuration.Parent != null)
            {
                configuration.Parent.AddTarget(parallel);
            }

            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("transition".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ((Parallel)parallel).AddTransition(ReadTransition(subTree, configuration));
                                reader.Skip();
                            }
                            else if ("state".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadState(subTree, configuration, scxml, (TransitionalState)parallel);
                                reader.Skip();
                            }
                            else if ("parallel".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadParallel(subTree, configuration, scxml, (TransitionalState)parallel);
                                reader.Skip();
                            }
                            else if ("onentry".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadOnEntry(subTree, configuration, (Parallel)parallel);
                                reader.Skip();
                            }
                            else if ("onexit".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadOnExit(subTree, configuration, (Parallel)parallel);
                                reader.Skip();
                            }
                            else if ("datamodel".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadDatamodel(subTree, configuration, null, (TransitionalState)parallel);
                                reader.Skip();
                            }
                            else if ("invoke".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadInvoke(subTree, configuration, (TransitionalState)parallel);
                                reader.Skip();
                            }
                            else if ("history".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadHistory(subTree, configuration, scxml, (TransitionalState)parallel);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "parallel", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "parallel", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;

                }

            }

        }

        /// <summary>
        /// Takes a State or null for a top-level final. Like states, each final is registered with
        /// its document and, for included files, with configuration.Parent. Its only accepted
        /// children are entry actions, exit actions and done data.
        /// </summary>
        private static void ReadFinal(XmlReader reader, ScConfiguration configuration, SCXML scxml, State parent)
        {
            Final final_ = new Final();
            final_.Id = ReadOrGeneratedTransitionTargetId(reader, scxml, "final");

            if (parent == null)
            {
                scxml.AddChild(final_);
            }
            else
            {
                parent.AddChild(final_);
            }

            scxml.AddTarget(final_);

            if (configuration.Parent != null)
            {
                configuration.Parent.AddTarget(final_);
            }

            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("onentry".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadOnEntry(subTree, configuration, final_);
                                reader.Skip();
                            }
                            else if ("onexit".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadOnExit(subTree, configuration, final_);
                                reader.Skip();
                            }
                            else if ("donedata".Equals(name) && final_.DoneData == null)
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadDoneData(subTree, configuration, final_);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "final", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "final", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;

                }

            }

        }

        /// <summary>
        /// Attaches the DoneData to the final first, then fills it. It ends up with either params
        /// or one content element: whichever kind appears first wins. Example: a param followed by
        /// a content element keeps the param and skips the content; in the reverse order, the
        /// content is kept and the param skipped.
        /// </summary>
        private static void ReadDoneData(XmlReader reader, ScConfiguration configuration, Final parent)
        {

            DoneData doneData = new DoneData();
            parent.DoneData = doneData;
            
            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("param".Equals(name))
                            {
                                if (doneData.Content == null)
                                {
                                    XmlReader subTree = reader.ReadSubtree();
                                    subTree.Read();
                                    ReadParam(subTree, configuration, doneData);
                                    reader.Skip();
                                }
                                else
                                {
                                    ReportIgnoredElement(reader, configuration, "donedata", nsURI, name);
                                }
                            }
                            else if ("content".Equals(name))
                            {
                                if (doneData.Params.Length == 0)
                                {
                                    XmlReader subTree = reader.ReadSubtree();
                                    subTree.Read();
                                    ReadContent(subTree, configuration, doneData);
                                    reader.Skip();
                                }
                                else
                                {
                                    ReportIgnoredElement(reader, configuration, "donedata", nsURI, name);
                                }
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "donedata", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "donedata", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;

                }

            }

        }

        /// <summary>
        /// Loads the document named by src and merges part of it into ts. The src is split at '#':
        /// "a.xml#s1" gives url "a.xml" and id "s1", and without '#' there is only the url. Without
        /// an id, a State takes the whole included document: an initial transition to its initial
        /// state, all its top-level children and its data model. With an id, the named target's
        /// content is copied into ts when both are States.
        /// </summary>
        private static void ReadTransitionalStateSrc(ScConfiguration configuration, string src, TransitionalState ts)
        {

            string[] parts = src.Split(new char[] { '#' });
            string url = parts[0];
            string scid = null;
            if (parts.Length > 1)
            {
                scid = parts[1];
            }

            SCXML subScxml = null;

            try
            {
                // The configuration passed in already carries the included file's resolver and the
                // outer Parent, so states in the sub-document register themselves in the outer
                // model as they are read. Any exception from the read is caught here and leaves
                // subScxml null.
                subScxml = ReadInternal(configuration, new Uri(url), null, null);
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(scid))
            {
                if (ts is State)
                {
                    State state = (State)ts;

                    Initial ini = new Initial();
                    SimpleTransition st = new SimpleTransition();
                    // The new initial transition targets the sub-document's initial attribute
                    // value, so the included machine starts where it would on its own.
                    st.Next = subScxml.Initial;
                    ini.Transition = st;
                    state.SetInitial(ini);

                    // Children move into the state as they are. Their states, parallels and finals
                    // were already registered in the outer document during the sub-read through
                    // configuration.Parent.
                    foreach (EnterableState child in subScxml.GetChildren())
                    {
                        state.AddChild(child);
                    }

                    state.DataModel = subScxml.DataModel;

                }

            }
            else
            {

                // Looks the id up in the sub-document's target map, which holds the states,
                // parallels, finals and histories read from it.
                Object target = subScxml.GetTargets()[scid];

                if (target is State && ts is State)
                {

                    State s = (State)ts;
                    State t = (State)target;

                    // Copies the target's entry and exit actions, data model, histories, children,
                    // invokes, initial and transitions into ts. ts keeps its own id and position
                    // in the outer tree. configuration.Parent is set here, because both callers
                    // fill it before calling.
                    foreach (OnEntry o in t.OnEntries)
                    {
                        s.Add(o);
                    }
                    foreach (OnExit o in t.OnExits)
                    {
                        s.Add(o);
                    }

                    s.DataModel = t.DataModel;

                    List<History> history = t.GetHistory();
                    foreach (History h in history)
                    {
                        s.AddHistory(h);
                        // Histories read in the sub-document were registered only in the
                        // sub-document's own target map, so they are added to the outer one here.
                        configuration.Parent.AddTarget(h);
                    }

                    foreach (EnterableState es in t.GetChildren())
                    {
                        s.AddChild(es);
                        configuration.Parent.AddTarget(es);
                        // Walks the child's descendants so that histories and states at every
                        // depth are known to the outer document.
                        ReadInExternalTargets(configuration.Parent, es);
                    }

                    foreach (Invoke i in t.GetInvokes())
                    {
                        s.AddInvoke(i);
                    }

                    if (t.GetInitial() != null)
                    {
                        s.SetInitial(t.GetInitial());
                    }

                    List<Transition> transitions = t.GetTransitions();
                    foreach (Transition tr in transitions)
                    {
                        s.AddTransition(tr);
                    }

                }

            }

        }

        /// <summary>
        /// Recursive helper: for each TransitionalState, registers its histories and children with
        /// parent and then descends into each child. Example: a child state A holding state B,
        /// which holds history H, registers B and H; A itself was registered by the caller.
        /// </summary>
        private static void ReadInExternalTargets(SCXML parent, EnterableState es)
        {
            if (es is TransitionalState)
            {
                foreach (History his in ((TransitionalState)es).GetHistory())
                {
                    parent.AddTarget(his);
                }
                foreach (EnterableState es2 in ((TransitionalState)es).GetChildren())
                {
                    parent.AddTarget(es2);
                    ReadInExternalTargets(parent, es2);
                }
            }
        }

        /// <summary>
        /// Collects data children into a new DataModel and stores it on the state when parent is
        /// given, otherwise on the document. Each caller passes exactly one of scxml and parent.
        /// The loop breaks on the closing tag instead of returning, so the assignment after it
        /// still runs. An empty datamodel element yields an empty model that still replaces any
        /// earlier one.
        /// </summary>
        private static void ReadDatamodel(XmlReader reader, ScConfiguration configuration, SCXML scxml, TransitionalState parent)
        {

            DataModel dataModel = new DataModel();

            reader.Read();
            while (!reader.EOF)
            {
                bool end = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("data".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadData(subTree, configuration, dataModel);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "datamodel", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "datamodel", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        end = true;
                        break;

                }

                if (end)
                {
                    break;
                }

            }

            if (parent == null)
            {
                scxml.DataModel = dataModel;
            }
            else
            {
                parent.DataModel = dataModel;
            }

        }

        /// <summary>
        /// Reads one data item. expr wins over src: with both present the conflict is reported and
        /// expr is still kept. With expr or src, the element's body is skipped; with neither, the
        /// inline content becomes the parsed value.
        /// </summary>
        private static void ReadData(XmlReader reader, ScConfiguration configuration, DataModel dm)
        {

            Data data = new Data();
            // ReadRequiredAV returns null for a missing id, so a data item without an id is still
            // added.
            data.Id = ReadRequiredAV(reader, "data", "id");

            string expr = ReadAV(reader, "expr");
            string src = ReadAV(reader, "src");

            if (!string.IsNullOrEmpty(expr))
            {
                if (!string.IsNullOrEmpty(src))
                {
                    ReportConflictingAttribute(reader, configuration, "data", "expr", "src");
                }
                data.Expr = expr;
                // Skip remaining content in case of "expr" attribute.
                // Ignore content
                SkipToEndElement(reader);
            }
            else if (!string.IsNullOrEmpty(src))
            {
                data.Src = src;
                SkipToEndElement(reader);
            }
            else
            {
                // ReadParsedValue loads the rest of the element into a DOM, which leaves the
                // reader past the element's content.
                ReadParsedValue(reader, configuration, data, false);
            }

            dm.Add(data);

        }

        /// <summary>
        /// Reads an invoke's attributes, then its param, finalize and content children. The invoke
        /// is attached to the state or parallel only after the children are read. autoforward is
        /// true only for the exact value "true".
        /// </summary>
        private static void ReadInvoke(XmlReader reader, ScConfiguration configuration, TransitionalState parent)
        {

            Invoke invoke = new Invoke();
            invoke.Id = ReadAV(reader, "id");
            invoke.IdLocation = ReadAV(reader, "idlocation");
            invoke.Src = ReadAV(reader, "src");
            invoke.SrcExpr = ReadAV(reader, "srcexpr");
            invoke.Type = ReadAV(reader, "type");
            invoke.IsAutoForward = ReadBooleanAV(reader, "invoke", "autoforward");
            invoke.NameList = ReadAV(reader, "namelist");

            reader.Read();
            // Stays true until the invoke's closing tag is met. The non-short-circuit & still ends
            // the loop once either condition is false.
            bool endInvokeFound = true;
            while (!reader.EOF & endInvokeFound)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("param".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadParam(subTree, configuration, invoke);
                                reader.Skip();
                            }
                            else if ("finalize".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                // The finalize block receives the enclosing state, not the invoke,
                                // as its Parent.
                                ReadFinalize(subTree, configuration, parent, invoke);
                                reader.Skip();
                            }
                            else if ("content".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadContent(subTree, configuration, invoke);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "invoke", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "invoke", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        endInvokeFound = false;
                        break;

                }

            }

            parent.AddInvoke(invoke);

        }

        /// <summary>
        /// Reads a name and one value source for a param. expr and location are exclusive. With
        /// both, the conflict leaves Expr and Location unset. With only expr, Expr is set; with
        /// only location, Location is set; with neither, ReadRequiredAV yields null for Location.
        /// The param is added to its container, and then the element's body is skipped.
        /// </summary>
        private static void ReadParam(XmlReader reader, ScConfiguration configuration, IParamsContainer parent)
        {

            Param param = new Param();
            param.Name = ReadRequiredAV(reader, "param", "name");

            string location = ReadAV(reader, "location");
            string expr = ReadAV(reader, "expr");

            if (!string.IsNullOrEmpty(expr))
            {
                if (!string.IsNullOrEmpty(location))
                {
                    ReportConflictingAttribute(reader, configuration, "param", "location", "expr");
                }
                else
                {
                    param.Expr = expr;
                }
            }
            else if (string.IsNullOrEmpty(location))
            {
                param.Location = ReadRequiredAV(reader, "param", "location");
            }
            else
            {
                param.Location = location;
            }

            parent.Add(param);
            SkipToEndElement(reader);

        }

        /// <summary>
        /// Builds the finalize block from the element's executable content, where
        /// ReadExecutableContext skips raise and send. Parent is set after the actions are read.
        /// </summary>
        private static void ReadFinalize(XmlReader reader, ScConfiguration configuration, TransitionalState state, Invoke invoke)
        {
            Finalize finalize = new Finalize();
            ReadExecutableContext(reader, configuration, finalize, null);
            invoke.Finalize = finalize;
            finalize.Parent = state;
        }

        /// <summary>
        /// With an expr, the body is skipped and only the expression is kept. Otherwise the body is
        /// parsed, and when the container is an Invoke the parser looks for an embedded scxml
        /// document. A later content element replaces an earlier one on the same container.
        /// </summary>
        private static void ReadContent(XmlReader reader, ScConfiguration configuration, IContentContainer contentContainer)
        {
            Content content = new Content();
            content.Expr = ReadAV(reader, "expr");
            if (!string.IsNullOrEmpty(content.Expr))
            {
                // Ignore content
                SkipToEndElement(reader);
            }
            else
            {
                ReadParsedValue(reader, configuration, content, contentContainer is Invoke);
            }
            contentContainer.Content = content;
        }

        /// <summary>
        /// Reads the transition of an initial element. If several transitions appear, the last one
        /// is kept; with none, the Initial is still set, holding no transition.
        /// </summary>
        private static void ReadInitial(XmlReader reader, ScConfiguration configuration, State state)
        {
            Initial initialElem = new Initial();

            reader.Read();
            while (!reader.EOF)
            {
                bool end = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("transition".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                initialElem.Transition = ReadSimpleTransition(subTree, configuration);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "initial", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "initial", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        end = true;
                        break;

                }

                if (end)
                {
                    break;
                }

            }

            state.SetInitial(initialElem);

        }

        /// <summary>
        /// History ids follow the same rule as state ids. Only the type value "deep" makes the
        /// history deep; any other value, or none, leaves it shallow. The history is linked and
        /// registered before its transition is read, and a later transition element replaces an
        /// earlier one.
        /// </summary>
        private static void ReadHistory(XmlReader reader, ScConfiguration configuration, SCXML scxml, TransitionalState ts)
        {

            History history = new History();
            history.Id = ReadOrGeneratedTransitionTargetId(reader, scxml, "history");
            history.IsDeep = "deep".Equals(ReadAV(reader, "type"));

            ts.AddHistory(history);
            scxml.AddTarget(history);

            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;
                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("transition".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                history.Transition = ReadTransition(subTree, configuration);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "history", nsURI, name);
                            }
                        }
                        else
                        {
                            ReportIgnoredElement(reader, configuration, "history", nsURI, name);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;

                }

            }

        }

        private static void ReadOnEntry(XmlReader reader, ScConfiguration configuration, EnterableState es)
        {
            OnEntry onEntry = new OnEntry();
            // The event attribute is read as a boolean flag, so only "true" sets RaiseEvent.
            onEntry.RaiseEvent = ReadBooleanAV(reader, "onentry", "event");

            ReadExecutableContext(reader, configuration, onEntry, null);

            es.Add(onEntry);

        }

        private static void ReadOnExit(XmlReader reader, ScConfiguration configuration, EnterableState es)
        {
            OnExit onExit = new OnExit();
            onExit.RaiseEvent = ReadBooleanAV(reader, "onexit", "event");

            ReadExecutableContext(reader, configuration, onExit, null);

            es.Add(onExit);

        }

        /// <summary>
        /// Reads the transition inside an initial element, which has no cond, event or port. Its
        /// actions are read as executable content.
        /// </summary>
        private static SimpleTransition ReadSimpleTransition(XmlReader reader, ScConfiguration configuration)
        {

            SimpleTransition transition = new SimpleTransition();
            transition.Id = ReadAV(reader, "id");
            transition.IsDerive = ReadBooleanAV(reader, "", "isderive");
            transition.Next = ReadAV(reader, "target");
            string type = ReadAV(reader, "type");

            if (!string.IsNullOrEmpty(type))
            {
                // Enum.Parse here is case-sensitive and throws ArgumentException when the text
                // names no TransitionType member.
                transition.Type = (TransitionType)Enum.Parse(typeof(TransitionType), type);
            }

            ReadExecutableContext(reader, configuration, transition, null);

            return transition;

        }

        /// <summary>
        /// Full transition reader for states, parallels and histories: id, cond, port, event,
        /// target and type attributes, then executable content. String attributes are trimmed, and
        /// blank ones become null.
        /// </summary>
        private static Transition ReadTransition(XmlReader reader, ScConfiguration configuration)
        {

            Transition transition = new Transition();
            transition.Id = ReadAV(reader, "id");
            // isderive is read as a boolean, and the empty element name passed along is not used.
            transition.IsDerive = ReadBooleanAV(reader, "", "isderive");
            transition.Cond = ReadAV(reader, "cond");
            transition.Port = ReadAV(reader, "port");
            transition.Event = ReadAV(reader, "event");
            transition.Next = ReadAV(reader, "target");
            string type = ReadAV(reader, "type");

            if (!string.IsNullOrEmpty(type))
            {
                transition.Type = (TransitionType)Enum.Parse(typeof(TransitionType), type);
            }

            ReadExecutableContext(reader, configuration, transition, null);

            return transition;

        }

        /// <summary>
        /// Reads executable content into executable, or into parent when reading the body of an if
        /// or foreach. ReadIf and ReadForeach call back here with themselves as parent, so nesting
        /// is handled by recursion. Each action keeps executable as its Parent but is stored in the
        /// innermost If or Foreach. The loop ends at the first closing tag at this level, which is
        /// the container element's own.
        /// </summary>
        private static void ReadExecutableContext(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {

            // parentName labels ignored elements and, when it is "if", allows elseif and else
            // children. An If parent yields "if", and any other non-null container yields
            // "foreach".
            string parentName = "";
            if (parent != null)
            {
                parentName = ((parent is If) ? "if" : "foreach");
            }
            else if (executable is SimpleTransition)
            {
                parentName = "transition";
            }
            else if (executable is OnEntry)
            {
                parentName = "onentry";
            }
            else if (executable is OnExit)
            {
                parentName = "onexit";
            }
            else if (executable is Finalize _)
            {
                parentName = "finalize";
            }

            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string nsURI = reader.NamespaceURI;
                        string name = reader.LocalName;

                        if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                        {
                            if ("raise".Equals(name))
                            {
                                // A raise inside finalize is skipped together with its content.
                                if (executable is Finalize _)
                                {
                                    ReportIgnoredElement(reader, configuration, "finalize", nsURI, name);
                                }
                                else
                                {
                                    XmlReader subTree = reader.ReadSubtree();
                                    subTree.Read();
                                    ReadRaise(subTree, configuration, executable, parent);
                                    reader.Skip();
                                }
                            }
                            else if ("foreach".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadForeach(subTree, configuration, executable, parent);
                                reader.Skip();
                            }
                            else if ("if".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadIf(subTree, configuration, executable, parent);
                                reader.Skip();
                            }
                            else if ("log".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadLog(subTree, executable, parent);
                                reader.Skip();
                            }
                            else if ("assign".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadAssign(subTree, configuration, executable, parent);
                                reader.Skip();
                            }
                            else if ("send".Equals(name))
                            {
                                if (executable is Finalize _)
                                {
                                    ReportIgnoredElement(reader, configuration, "finalize", nsURI, name);
                                }
                                else
                                {
                                    XmlReader subTree = reader.ReadSubtree();
                                    subTree.Read();
                                    ReadSend(subTree, configuration, executable, parent);
                                    reader.Skip();
                                }
                            }
                            else if ("sendasyn".Equals(name))
                            {
                                if (executable is Finalize _)
                                {
                                    ReportIgnoredElement(reader, configuration, "finalize", nsURI, name);
                                }
                                else
                                {
                                    XmlReader subTree = reader.ReadSubtree();
                                    subTree.Read();
                                    ReadSendAsyn(subTree, configuration, executable, parent);
                                    reader.Skip();
                                }
                            }
                            else if ("cancel".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadCancel(subTree, configuration, executable, parent);
                                reader.Skip();
                            }
                            else if ("script".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadScript(subTree, configuration, executable, parent);
                                reader.Skip();
                            }
                            else if ("if".Equals(parentName) && "elseif".Equals(name))
                            {
                                // elseif and else are accepted only directly inside an if. They
                                // are stored as markers in the If's action list, between the
                                // actions they separate. Example: an if holding log, elseif, log
                                // leaves the If with log, ElseIf, log in that order.
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadElseIf(subTree, executable, (If)parent);
                                reader.Skip();
                            }
                            else if ("if".Equals(parentName) && "else".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadElse(subTree, executable, (If)parent);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, parentName, nsURI, name);
                            }
                        }
                        else if (SCXML_COMMONS_CUSTOM_ACTIONS.Equals(nsURI))
                        {
                            // The commons namespace offers only var here, read through the same
                            // custom-action path using the built-in Var action description.
                            if ("var".Equals(name))
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadCustomAction(subTree, configuration, Var.CUSTOM_SCACTION, executable, parent);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, parentName, nsURI, name);
                            }

                        }
                        else
                        {
                            // Elements in any other namespace are matched against the configured
                            // custom actions by namespace URI and local name. The first matching
                            // entry wins, and an element with no match is skipped with its
                            // content.
                            CustomScAction customScAction = null;
                            if (configuration.CustomActions != null && configuration.CustomActions.Count > 0)
                            {
                                foreach (CustomScAction csa in configuration.CustomActions)
                                {
                                    if (csa.NameSpaceURI.Equals(nsURI) && csa.LocalName.Equals(name))
                                    {
                                        customScAction = csa;
                                        break;
                                    }
                                }
                            }

                            if (customScAction != null)
                            {
                                XmlReader subTree = reader.ReadSubtree();
                                subTree.Read();
                                ReadCustomAction(subTree, configuration, customScAction, executable, parent);
                                reader.Skip();
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, parentName, nsURI, name);
                            }

                        }
                        break;

                    case XmlNodeType.EndElement:
                        return;

                }

            }

        }

        /// <summary>
        /// Stores a raise with its event name. Like each action reader here, it adds to parent when
        /// inside if or foreach, and otherwise directly to executable.
        /// </summary>
        private static void ReadRaise(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {

            if (executable is Finalize _)
            {
                ReportIgnoredElement(reader, configuration, "finalize", SCXML_TARGET_NAMESPACE_URI, "raise");
            }
            else
            {
                Raise raise = new Raise();
                raise.Event = ReadAV(reader, "event");
                raise.Parent = executable;
                if (parent != null)
                {
                    parent.Add(raise);
                }
                else
                {
                    executable.Add(raise);
                }
                SkipToEndElement(reader);
            }

        }

        /// <summary>
        /// Adds the If to its container first, then reads the if body with the If as the new
        /// parent, so body actions and elseif/else markers land inside it. cond goes through
        /// ReadRequiredAV, which yields null when it is absent.
        /// </summary>
        private static void ReadIf(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {

            If iff = new If();
            iff.Cond = ReadRequiredAV(reader, "if", "cond");
            iff.Parent = executable;
            if (parent != null)
            {
                parent.Add(iff);
            }
            else
            {
                executable.Add(iff);
            }

            ReadExecutableContext(reader, configuration, executable, iff);

        }

        /// <summary>
        /// Records the condition of an elseif marker. Any content inside the element itself is
        /// skipped.
        /// </summary>
        private static void ReadElseIf(XmlReader reader, Executable executable, If iff)
        {
            ElseIf elseIf = new ElseIf();
            elseIf.Cond = ReadRequiredAV(reader, "elseif", "cond");
            elseIf.Parent = executable;
            iff.Add(elseIf);
            SkipToEndElement(reader);
        }

        private static void ReadElse(XmlReader reader, Executable executable, If iff)
        {
            Else elze = new Else();
            elze.Parent = executable;
            iff.Add(elze);
            SkipToEndElement(reader);
        }

        /// <summary>
        /// array and item go through ReadRequiredAV, and index is optional. The loop body is read
        /// with the Foreach as parent, so its actions are stored inside it.
        /// </summary>
        private static void ReadForeach(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {

            Foreach foreacn = new Foreach();
            foreacn.Array = ReadRequiredAV(reader, "foreach", "array");
            foreacn.Item = ReadRequiredAV(reader, "foreach", "item");
            foreacn.Index = ReadAV(reader, "index");
            foreacn.Parent = executable;
            if (parent != null)
            {
                parent.Add(foreacn);
            }
            else
            {
                executable.Add(foreacn);
            }

            ReadExecutableContext(reader, configuration, executable, foreacn);

        }

        /// <summary>
        /// Records the expression and label of a log action and skips the rest of the element.
        /// </summary>
        private static void ReadLog(XmlReader reader, Executable executable, IScActionsContainer parent)
        {

            Log log = new Log();
            log.Expr = ReadAV(reader, "expr");
            log.Label = ReadAV(reader, "label");
            log.Parent = executable;
            if (parent != null)
            {
                parent.Add(log);
            }
            else
            {
                executable.Add(log);
            }

            SkipToEndElement(reader);

        }

        /// <summary>
        /// Reads an assign. location is read as required, and expr and src are exclusive. With
        /// both, both strings stay on the object and the body is left unread for the caller's Skip.
        /// With expr, the body is skipped; with src, the resource is resolved and parsed now; with
        /// neither, the inline body is parsed.
        /// </summary>
        private static void ReadAssign(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {

            ScAssign assign = new ScAssign();

            assign.Expr = ReadAV(reader, "expr");
            assign.Location = ReadRequiredAV(reader, "assign", "location");
            assign.Src = ReadAV(reader, "src");
            // ReadAV already maps blank values to null, so a null test here matches an emptiness
            // test.
            if (assign.Expr != null && assign.Src != null)
            {
                ReportConflictingAttribute(reader, configuration, "assign", "expr", "src");
            }
            else if (assign.Expr != null)
            {
                SkipToEndElement(reader);
            }
            else if (assign.Src != null)
            {
                SkipToEndElement(reader);
                string path = assign.Src;
                if (configuration.PathResolver != null)
                {
                    path = configuration.PathResolver.ResolverPath(path);
                }
                try
                {
                    // The resource is parsed while the document is read. An IOException from the
                    // parser surfaces as a ModelException from the Read call. Example:
                    // src="init.json" resolves against the current document's location when a
                    // resolver is set.
                    assign.ParsedValue = ContentParser.DEFAULT_PARSER.ParseResource(path);
                }
                catch (IOException re)
                {
                    throw new ModelException(re);
                }
            }
            else
            {
                ReadParsedValue(reader, configuration, assign, false);
            }

            assign.Parent = executable;
            if (parent != null)
            {
                parent.Add(assign);
            }
            else
            {
                executable.Add(assign);
            }

        }

        /// <summary>
        /// Reads a send. For id/idlocation, delay/delayexpr, target/targetexpr and type/typeexpr,
        /// the literal is always kept, and the expression form is stored only when the literal is
        /// absent; for event/eventexpr, EventExpr is stored in either case. Example: delay="1s"
        /// with delayexpr="d" keeps Delay "1s" and leaves DelayExpr unset.
        /// </summary>
        private static void ReadSend(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {

            if (executable is Finalize _)
            {
                ReportIgnoredElement(reader, configuration, "finalize", SCXML_TARGET_NAMESPACE_URI, "send");
            }
            else
            {

                Send send = new Send();

                send.Id = ReadAV(reader, "id");
                string idlocation = ReadAV(reader, "idlocation");
                if (!string.IsNullOrEmpty(idlocation))
                {
                    if (!string.IsNullOrEmpty(send.Id))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "id", "idlocation");
                    }
                    else
                    {
                        send.IdLocation = idlocation;
                    }
                }

                send.Delay = ReadAV(reader, "delay");
                string delayexpr = ReadAV(reader, "delayexpr");
                if (!string.IsNullOrEmpty(delayexpr))
                {
                    if (!string.IsNullOrEmpty(send.Delay))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "delay", "delayexpr");
                    }
                    else
                    {
                        send.DelayExpr = delayexpr;
                    }
                }

                send.Event = ReadAV(reader, "event");
                string eventexpr = ReadAV(reader, "eventexpr");
                if (!string.IsNullOrEmpty(eventexpr))
                {
                    if (!string.IsNullOrEmpty(send.Event))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "event", "eventexpr");
                    }
                    else
                    {
                        send.EventExpr = eventexpr;
                    }
                    if (!string.IsNullOrEmpty(eventexpr))
                    { 
                        send.EventExpr = eventexpr;
                    }
                }


                send.Hints = ReadAV(reader, "hints");
                send.NameList = ReadAV(reader, "namelist");

                send.Target = ReadAV(reader, "target");
                string targetexpr = ReadAV(reader, "targetexpr");
                if (!string.IsNullOrEmpty(targetexpr))
                {
                    if (!string.IsNullOrEmpty(send.Target))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "target", "targetexpr");
                    }
                    else
                    {
                        send.TargetExpr = targetexpr;
                    }
                }

                send.Type = ReadAV(reader, "type");
                string typeexpr = ReadAV(reader, "typeexpr");
                if (!string.IsNullOrEmpty(typeexpr))
                {
                    if (!string.IsNullOrEmpty(send.Type))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "type", "typeexpr");
                    }
                    else
                    {
                        send.TypeExpr = typeexpr;
                    }
                }

                // Children follow. Params are accepted while no content has been read, and content
                // only while there is neither a namelist nor any param. Example: namelist="a b"
                // followed by a content element skips the content.
                reader.Read();
                bool endElementFound = true;
                while (!reader.EOF & endElementFound)
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string nsURI = reader.NamespaceURI;
                            string name = reader.LocalName;
                            if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                            {
                                if ("param".Equals(name))
                                {
                                    if (send.Content == null)
                                    {
                                        XmlReader subTree = reader.ReadSubtree();
                                        subTree.Read();
                                        ReadParam(subTree, configuration, send);
                                        reader.Skip();
                                    }
                                    else
                                    {
                                        ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                                    }
                                }
                                else if ("content".Equals(name))
                                {
                                    if (string.IsNullOrEmpty(send.NameList) && send.Params.Length == 0)
                                    {
                                        XmlReader subTree = reader.ReadSubtree();
                                        subTree.Read();
                                        ReadContent(subTree, configuration, send);
                                        reader.Skip();
                                    }
                                    else
                                    {
                                        ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                                    }
                                }
                                else
                                {
                                    ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                                }
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                            }
                            break;

                        case XmlNodeType.EndElement:
                            endElementFound = false;
                            break;

                    }

                }

                send.Parent = executable;
                if (parent != null)
                {
                    parent.Add(send);
                }
                else
                {
                    executable.Add(send);
                }

            }

        }

        /// <summary>
        /// Follows the same rules as ReadSend but builds a SendAsyn. Ignored children and conflicts
        /// are labelled "send".
        /// </summary>
        private static void ReadSendAsyn(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {

            if (executable is Finalize _)
            {
                ReportIgnoredElement(reader, configuration, "finalize", SCXML_TARGET_NAMESPACE_URI, "send");
            }
            else
            {

                SendAsyn sendAsyn = new SendAsyn();

                sendAsyn.Id = ReadAV(reader, "id");
                string idlocation = ReadAV(reader, "idlocation");
                if (!string.IsNullOrEmpty(idlocation))
                {
                    if (!string.IsNullOrEmpty(sendAsyn.Id))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "id", "idlocation");
                    }
                    else
                    {
                        sendAsyn.IdLocation = idlocation;
                    }
                }

                sendAsyn.Delay = ReadAV(reader, "delay");
                string delayexpr = ReadAV(reader, "delayexpr");
                if (!string.IsNullOrEmpty(delayexpr))
                {
                    if (!string.IsNullOrEmpty(sendAsyn.Delay))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "delay", "delayexpr");
                    }
                    else
                    {
                        sendAsyn.DelayExpr = delayexpr;
                    }
                }

                sendAsyn.Event = ReadAV(reader, "event");
                string eventexpr = ReadAV(reader, "eventexpr");
                if (!string.IsNullOrEmpty(eventexpr))
                {
                    if (!string.IsNullOrEmpty(sendAsyn.Event))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "event", "eventexpr");
                    }
                    // EventExpr is stored whether or not event is also present.
                    sendAsyn.EventExpr = eventexpr;
                }

                sendAsyn.Hints = ReadAV(reader, "hints");
                sendAsyn.NameList = ReadAV(reader, "namelist");

                sendAsyn.Target = ReadAV(reader, "target");
                string targetexpr = ReadAV(reader, "targetexpr");
                if (!string.IsNullOrEmpty(targetexpr))
                {
                    if (!string.IsNullOrEmpty(sendAsyn.Target))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "target", "targetexpr");
                    }
                    else
                    {
                        sendAsyn.TargetExpr = targetexpr;
                    }
                }

                sendAsyn.Type = ReadAV(reader, "type");
                string typeexpr = ReadAV(reader, "typeexpr");
                if (!string.IsNullOrEmpty(typeexpr))
                {
                    if (!string.IsNullOrEmpty(sendAsyn.Type))
                    {
                        ReportConflictingAttribute(reader, configuration, "send", "type", "typeexpr");
                    }
                    else
                    {
                        sendAsyn.TypeExpr = typeexpr;
                    }
                }

                reader.Read();
                bool endElementFound = true;
                while (!reader.EOF & endElementFound)
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            string nsURI = reader.NamespaceURI;
                            string name = reader.LocalName;
                            if (SCXML_TARGET_NAMESPACE_URI.Equals(nsURI))
                            {
                                if ("param".Equals(name))
                                {
                                    if (sendAsyn.Content == null)
                                    {
                                        XmlReader subTree = reader.ReadSubtree();
                                        subTree.Read();
                                        ReadParam(subTree, configuration, sendAsyn);
                                        reader.Skip();
                                    }
                                    else
                                    {
                                        ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                                    }
                                }
                                else if ("content".Equals(name))
                                {
                                    if (string.IsNullOrEmpty(sendAsyn.NameList) && sendAsyn.Params.Length == 0)
                                    {
                                        XmlReader subTree = reader.ReadSubtree();
                                        subTree.Read();
                                        ReadContent(subTree, configuration, sendAsyn);
                                        reader.Skip();
                                    }
                                    else
                                    {
                                        ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                                    }
                                }
                                else
                                {
                                    ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                                }
                            }
                            else
                            {
                                ReportIgnoredElement(reader, configuration, "send", nsURI, name);
                            }
                            break;

                        case XmlNodeType.EndElement:
                            endElementFound = false;
                            break;

                    }

                }

                sendAsyn.Parent = executable;
                if (parent != null)
                {
                    parent.Add(sendAsyn);
                }
                else
                {
                    executable.Add(sendAsyn);
                }

            }

        }

        /// <summary>
        /// Reads a cancel. sendid wins over sendidexpr, whose value is stored as SendExpr only when
        /// sendid is absent. The rest of the element is skipped.
        /// </summary>
        private static void ReadCancel(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {
            Cancel cancel = new Cancel();
            cancel.SendId = ReadAV(reader, "sendid");
            string sendidexpr = ReadAV(reader, "sendidexpr");
            if (!string.IsNullOrEmpty(sendidexpr))
            {
                if (!string.IsNullOrEmpty(cancel.SendId))
                {
                    ReportConflictingAttribute(reader, configuration, "cancel", "sendid", "sendidexpr");
                }
                else
                {
                    cancel.SendExpr = sendidexpr;
                }
            }
            cancel.Parent = executable;
            if (parent != null)
            {
                parent.Add(cancel);
            }
            else
            {
                executable.Add(cancel);
            }
            SkipToEndElement(reader);
        }

        private static void ReadScript(XmlReader reader, ScConfiguration configuration, Executable executable, IScActionsContainer parent)
        {
            Script script = ReadScript(reader, configuration);
            script.Parent = executable;
            if (parent != null)
            {
                parent.Add(script);
            }
            else
            {
                executable.Add(script);
            }
        }

        /// <summary>
        /// Called for the first top-level script only. The script is flagged global and stored on
        /// the document rather than in any action list.
        /// </summary>
        private static void ReadGlobalScript(XmlReader reader, ScConfiguration configuration, SCXML scxml)
        {
            Script script = ReadScript(reader, configuration);
            script.IsGlobalScript = true;
            scxml.GlobalScript = script;
        }

        /// <summary>
        /// A script either points to a file through src, in which case its body is skipped, or
        /// carries inline text that ReadBody collects. Example: a script element with the text x =
        /// 1; gives ScriptText "x = 1;".
        /// </summary>
        private static Script ReadScript(XmlReader reader, ScConfiguration configuration)
        {
            Script script = new Script();
            script.Src = ReadAV(reader, "src");
            if (!string.IsNullOrEmpty(script.Src))
            {
                string path = script.Src;
                if (configuration.PathResolver != null)
                {
                    path = configuration.PathResolver.ResolverPath(path);
                }
                // Ignore content
                SkipToEndElement(reader);
            }
            else
            {
                script.ScriptText = ReadBody(reader);
            }

            return script;
        }

        /// <summary>
        /// Creates the action object by reflection, copies each attribute onto it through a
        /// matching public setter, and wraps it so the element's prefix, local name and attributes
        /// are kept. The class is found with Type.GetType on its FullName; without an assembly
        /// name, that searches the calling assembly and the core library. Activator.CreateInstance
        /// also needs a public parameterless constructor.
        /// </summary>
        private static void ReadCustomAction(XmlReader reader, ScConfiguration configuration, CustomScAction customAction, Executable executable, IScActionsContainer parent)
        {

            string className = customAction.SCActionClass.FullName;

            object ca = null;

            try
            {
                ca = System.Activator.CreateInstance(Type.GetType(className));
            }
            catch (Exception e)
            {
                throw e;
            }

            // A class that does not derive from ScAction fails this cast with
            // InvalidCastException.
            ScAction sca = (ScAction)ca;

            CustomScActionWrapper wrapper = new CustomScActionWrapper();

            wrapper.ScAction = sca;
            wrapper.Prefix = reader.Prefix;
            wrapper.LocalName = reader.LocalName;

            // namespaces
            Dictionary<string, string> namespaces = ReadNamespaces(reader);
            if (namespaces != null)
            {
                foreach (string key in namespaces.Keys)
                {
                    wrapper.NameSpaces[key] = namespaces[key];
                }
            }

            // custom attributes
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            // Each attribute is recorded under its qualified name and also offered to a setter.
            // The setter name is "set_" plus the attribute name with its first letter upper-cased:
            // expr becomes set_Expr, the setter of a public Expr property. When no such method
            // exists, the value is only recorded.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                string localName = reader.Name;
                string qName = CreateQualifiedName(reader.Prefix, localName);
                string value = reader.Value;
                attributes[qName] = value;

                string setter = "set_" + localName.Substring(0, 1).ToUpper() + localName.Substring(1);
                try
                {
                    var methodInfo = Type.GetType(className).GetMethod(setter);
                    methodInfo?.Invoke(sca, new object[] { value });
                }
                catch (Exception e)
                {
                    throw e;
                }

            }
            // Attributes stays unset on the wrapper when the element has none.
            if (attributes.Count > 0)
            {
                wrapper.Attributes = attributes;
            }

            // Actions that hold a parsed value receive the element's content, and the others have
            // it skipped.
            if (sca is IParsedValueContainer)
            {
                ReadParsedValue(reader, configuration, (sca as IParsedValueContainer), false);
            }
            else
            {
                SkipToEndElement(reader);
            }

            wrapper.Parent = executable;
            if (parent != null)
            {
                parent.Add(wrapper);
            }
            else
            {
                executable.Add(wrapper);
            }

        }

        /// <summary>
        /// Turns an element's content into a parsed value. The element is loaded into a DOM, and
        /// its child nodes decide the result. For invoke content, the first child element must be
        /// an scxml document in the SCXML namespace and is kept as serialized XML. A single text or
        /// CDATA child becomes a trimmed, space-normalised TextValue that records whether it was
        /// CDATA. One other node becomes a NodeValue, and several nodes become a NodeListValue. An
        /// element with no children leaves ParsedValue as it was.
        /// </summary>
        private static void ReadParsedValue(XmlReader reader, ScConfiguration configuration, IParsedValueContainer valueContainer, bool invokeContent)
        {

            XmlElement element = ReadElement(reader);

            if (element.HasChildNodes)
            {

                XmlNodeList childs = element.ChildNodes;

                XmlNode child = childs[0];
                bool cdata = (child.NodeType == XmlNodeType.CDATA);

                if (invokeContent)
                {

                    // Looks past leading non-element nodes to the first element child. If there is
                    // none, child stays on a non-element node and no value is set.
                    if (child.NodeType != XmlNodeType.Element)
                    {
                        for (int i = 1, n = childs.Count; i < n; i++)
                        {
                            child = childs[i];
                            if (child.NodeType == XmlNodeType.Element)
                            {
                                break;
                            }
                        }
                    }

                    if (child.NodeType == XmlNodeType.Element
                        && "scxml".Equals(child.LocalName)
                        && SCXML_TARGET_NAMESPACE_URI.Equals(child.NamespaceURI))
                    {
                        try
                        {
                            // ContentParser serialises the embedded document back to XML text, and
                            // it is kept as a NodeTextValue. An IOException during serialisation
                            // is caught and leaves ParsedValue null.
                            valueContainer.ParsedValue = new NodeTextValue(ContentParser.DEFAULT_PARSER.ToXml(child));
                        }
                        catch (IOException) { }

                    }

                    // When no scxml document was found, the invoke content goes through
                    // ReportIgnoredElement, and ParsedValue stays null.
                    if (valueContainer.ParsedValue == null)
                    {
                        ReportIgnoredElement(reader, configuration, "invoke", SCXML_TARGET_NAMESPACE_URI, "content");
                    }

                }
                else if (childs.Count == 1 && (cdata || child.NodeType == XmlNodeType.Text))
                {

                    // Whitespace is trimmed from both ends before classification, so the language
                    // and JSON tests see the bare text.
                    string content = ContentParser.TrimContent(child.Value);
                    // Text that ContentParser recognises as JSON falls into the middle branch,
                    // which sets no value. Text of either other kind is stored as space-normalised
                    // text.
                    if (ContentParser.HasLanguage(content))
                    {
                        valueContainer.ParsedValue = new TextValue(ContentParser.SpaceNormalizeContent(content), cdata);
                    }
                    else if (ContentParser.HasJsonSignature(content))
                    {
                    }
                    else
                    {
                        valueContainer.ParsedValue = new TextValue(ContentParser.SpaceNormalizeContent(content), cdata);
                    }

                }
                else if (childs.Count == 1)
                {
                    valueContainer.ParsedValue = new NodeValue(child);
                }
                else
                {

                    // Example: a data element holding two empty child elements has two child nodes
                    // and yields a NodeListValue holding both. Whitespace between them does not
                    // become a node, because the readers ignore whitespace.
                    List<XmlNode> nodes = new List<XmlNode>();
                    for (int i = 0, n = childs.Count; i < n; i++)
                    {
                        nodes.Add(childs[i]);
                    }
                    valueContainer.ParsedValue = new NodeListValue(nodes);

                }

            }

        }

        /// <summary>
        /// Loads the remaining subtree into a new XmlDocument, which consumes the reader to the end
        /// of the element. It returns the root element by looking it up under the name of the
        /// document's first child.
        /// </summary>
        private static XmlElement ReadElement(XmlReader reader)
        {
            XmlDocument document = new XmlDocument();
            document.Load(reader);
            XmlNode root = document.FirstChild;
            return document[root.Name];
        }

        /// <summary>
        /// Collects the text of an element. Text, CDATA, entity references and whitespace are
        /// appended in order, comments are dropped, and nested elements are skipped with their
        /// content. Example: text a, a CDATA section holding b, then text c yields "abc". Reading
        /// stops at the first EndElement reached in this loop.
        /// </summary>
        private static string ReadBody(XmlReader reader)
        {

            StringBuilder body = new StringBuilder();
            while (reader.Read())
            {
                bool end = false;

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        SkipToEndElement(reader);
                        break;

                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.EntityReference:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        body.Append(reader.Value);
                        break;

                    case XmlNodeType.Comment:
                        break;

                    case XmlNodeType.EndElement:
                        end = true;
                        break;

                }

                if (end)
                {
                    break;
                }

            }

            return body.ToString();

        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// Builds an XmlReader from the first usable source in the order URL, path, StreamReader.
        /// Comments and insignificant whitespace are dropped, so the parse loops meet fewer node
        /// kinds. A path is made absolute and turned into a file URI first. With no usable source,
        /// it returns null.
        /// </summary>
        private static XmlReader GetReader(ScConfiguration configuration, Uri url, string path, StreamReader reader)
        {

            XmlReader xmlReader = null;
            if (url != null)
            {
#pragma warning disable CA2000
                xmlReader = XmlReader.Create(url.ToString(), new XmlReaderSettings
#pragma warning restore CA2000
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true
                });
            }
            else if (!string.IsNullOrEmpty(path))
            {
                string normalpath = new FileInfo(path).FullName;
#pragma warning disable CA2000
                xmlReader = XmlReader.Create(new Uri(normalpath).ToString(), new XmlReaderSettings
#pragma warning restore CA2000
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true
                });
            }
            else if (reader != null)
            {
                xmlReader = XmlReader.Create(reader, new XmlReaderSettings
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true
                });
            }

            return xmlReader;

        }

        /// <summary>
        /// Reads an attribute by name, trimmed, and gives null when it is missing or blank.
        /// Example: id="  s1 " gives "s1".
        /// </summary>
        private static string ReadAV(XmlReader reader, string attrLocalName)
        {
            return NullIfEmpty(reader.GetAttribute(attrLocalName));
        }

        /// <summary>
        /// Examples: null gives null, "   " gives null, and " a " gives "a".
        /// </summary>
        private static string NullIfEmpty(string input)
        {
            return (!string.IsNullOrEmpty(input) && input.Trim().Length > 0
                ? input.Trim() : null);
        }

        /// <summary>
        /// Only the exact trimmed text "true" yields true; "TRUE", "1" or a missing attribute all
        /// yield false. elementName is not consulted.
        /// </summary>
        private static bool ReadBooleanAV(XmlReader reader, string elementName, string attrLocalName)
        {
            string value = NullIfEmpty(reader.GetAttribute(attrLocalName));
            bool result = "true".Equals(value);
            return result;
        }

        /// <summary>
        /// Example: prefix "my" and name "act" give "my:act"; an empty or null prefix gives "act"
        /// alone.
        /// </summary>
        private static string CreateQualifiedName(string prefix, string localName)
        {
            return ((!string.IsNullOrEmpty(prefix) && prefix.Length > 0) ? prefix + ":" : "") + localName;
        }

        /// <summary>
        /// Behaves exactly like ReadAV: a missing attribute yields null and nothing is raised.
        /// elementName is not consulted.
        /// </summary>
        private static string ReadRequiredAV(XmlReader reader, string elementName, string attrLocalName)
        {
            string value = NullIfEmpty(reader.GetAttribute(attrLocalName));
            return value;
        }

        /// <summary>
        /// Example: an element without an id receives the document's generated id, and id="a" is
        /// kept. An authored id beginning with SCXML.GENERATED_TT_ID_PREFIX throws ModelException,
        /// which keeps authored ids apart from generated ones.
        /// </summary>
        private static string ReadOrGeneratedTransitionTargetId(XmlReader reader, SCXML scxml, string elementName)
        {
            string id = ReadAV(reader, "id");
            if (id == null)
            {
                id = scxml.GenerateTransitionTargetId;
            }
            else if (id.StartsWith(SCXML.GENERATED_TT_ID_PREFIX))
            {
                throw new ModelException("");
            }
            return id;
        }

        /// <summary>
        /// Returns a new, empty dictionary without inspecting the reader, so the namespace maps of
        /// the document and of custom actions start empty.
        /// </summary>
        private static Dictionary<string, string> ReadNamespaces(XmlReader reader)
        {
            Dictionary<string, string> namespaces = new Dictionary<string, string>();
            return namespaces;
        }

        /// <summary>
        /// Moves the reader past the current element and everything inside it; the remaining
        /// parameters are not used. Each parse loop relies on this call to advance past an element
        /// it does not read.
        /// </summary>
        private static void ReportIgnoredElement(XmlReader reader, ScConfiguration configuration, string parent, string nsURI, string name)
        {
            reader.Skip();
        }

        /// <summary>
        /// Advances to the end tag that matches the element the reader is on. depth starts at 1 for
        /// that element, rises on each nested start tag and falls on each end tag. Example: on a in
        /// a, b, /b, /a, reading b makes 2, /b makes 1, and /a makes 0, which stops the loop. If
        /// the input ends first, Read returns false and the loop stops.
        /// </summary>
        private static void SkipToEndElement(XmlReader reader)
        {
            int depth = 1;
            while (depth > 0 && reader.Read())
            {
                XmlNodeType type = reader.NodeType;
#pragma warning disable IDE0066 // Convert switch statement to expression
                switch (type)
#pragma warning restore IDE0066 // Convert switch statement to expression
                {
                    case XmlNodeType.Element:
                        depth++;
                        break;
                    case XmlNodeType.EndElement:
                        depth--;
                        break;
                }
            }
        }

        /// <summary>
        /// The body is empty, so a conflict changes nothing by itself, and the calling branch alone
        /// decides which attribute value is stored.
        /// </summary>
        private static void ReportConflictingAttribute(XmlReader reader, ScConfiguration configuration, string element, String attr, string conflictingAttr)
        {
        }

        #endregion

        #region Constructors and Constants

        private const string SCXML_REQUIRED_VERSION = "1.0";

        private const string XMLNS_DEFAULT = "";

        /// <summary>
        /// The W3C SCXML namespace. Only elements in it are read as core SCXML; elements in other
        /// namespaces are skipped or treated as custom actions.
        /// </summary>
        private const string SCXML_TARGET_NAMESPACE_URI = "http://www.w3.org/2005/07/scxml";

        /// <summary>
        /// Namespace of the built-in var custom action, accepted in executable content.
        /// </summary>
        private const string SCXML_COMMONS_CUSTOM_ACTIONS = "https://commons.apache.org/scxml";

        /// <summary>
        /// Keeps the class from being instantiated, since all its methods are static.
        /// </summary>
        private SCXMLReader()
        {
            // private constructor for utility class
        }

        private const string ERR_NULL_PATH = "Cannot parse null path";

        private const string ERR_NULL_URL = "Cannot parse null URL";

        private const string ERR_NULL_READ = "Cannot parse null Reader";

        /// <summary>
        /// Format arguments: {0} is the value, {1} the attribute, {2} the element and {3} the
        /// location.
        /// </summary>
        private const string ERR_ATTRIBUTE_NOT_BOOLEAN = "Illegal value \"{0}\""
            + "for attribute \"{1}\"" + " in element <{2}> at {3}. Only the value \"true\" or \"false\" is allowed.";


        #endregion

    }

}
