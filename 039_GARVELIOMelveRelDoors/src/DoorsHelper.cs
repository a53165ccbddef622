/*
 * Builds a display tree of TreeNodeModel objects over DOORS projects and modules through one
 * shared instance. AddRootNode appends a root to the caller's top-level list. AddProjectNode and
 * AddModuleNode attach a child under the node whose Id matches parentNodeId, which FindNodeById
 * locates anywhere in the tree. Each add returns the new node's Id, so the caller adds the root
 * first, then projects under its Id, then modules under a project's Id. Null input returns null
 * and adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.Doors
{
    public sealed class DoorsHelper
    {
        /// <summary>
        /// The single instance is built when the type initializes, and the private constructor
        /// blocks outside construction, so every caller gets this object.
        /// </summary>
        private static DoorsHelper _InnerService = new DoorsHelper();
        private DoorsHelper()
        {
        }

        public static DoorsHelper Instance()
        {
            return _InnerService;
        }

        public string AddRootNode(List<TreeNodeModel> nodes)
        {
            if (nodes == null)
            {
                return null;
            }

            // The Id is a fresh GUID, so it is unrelated to the DOORS data, which goes in DataId.
            string rootNodeId = Guid.NewGuid().ToString();
            TreeNodeModel rootNode = new TreeNodeModel
            {
                Id = rootNodeId,
                Name = "DOORS Database",
                DataId = ""
            };
            nodes.Add(rootNode);
            return rootNodeId;
        }

        public string AddProjectNode(List<TreeNodeModel> nodes, string parentNodeId, DoorsProject project)
        {
            if (nodes == null || project == null)
            {
                return null;
            }

            string nodeId = Guid.NewGuid().ToString();
            TreeNodeModel projectNode = new TreeNodeModel
            {
                Id = nodeId,
                Name = project.ProjectName,
                Pid = parentNodeId,
                DataId = project.ProjectID,
                Tag = project
            };

            // If no node has parentNodeId, the new node is not attached anywhere, yet its Id is
            // still returned.
            var parentNode = FindNodeById(nodes, parentNodeId);
            if (parentNode != null)
            {
                parentNode.SubNodes.Add(projectNode);
            }

            return nodeId;
        }

        public string AddModuleNode(List<TreeNodeModel> nodes, string parentNodeId, DoorsModule module)
        {
            // Unlike AddProjectNode, a null or empty parent Id is rejected here before any node is
            // built.
            if (nodes == null || string.IsNullOrEmpty(parentNodeId) || module == null)
            {
                return null;
            }

            string nodeId = Guid.NewGuid().ToString();
            TreeNodeModel moduleNode = new TreeNodeModel
            {
                Id = nodeId,
                Name = module.ModuleName,
                Pid = parentNodeId,
                DataId = module.ModuleID,
                Tag = module
            };

            var parentNode = FindNodeById(nodes, parentNodeId);
            if (parentNode != null)
            {
                parentNode.SubNodes.Add(moduleNode);
            }

            return nodeId;
        }

        /// <summary>
        /// Depth-first, pre-order search: each node is checked before its children, so the first
        /// match in that order wins. Returns null if nothing matches, and recursion depth equals
        /// tree depth.
        /// </summary>
        private TreeNodeModel FindNodeById(List<TreeNodeModel> nodes, string targetId)
        {
            foreach (var node in nodes)
            {
                if (node.Id == targetId)
                {
                    return node;
                }

                // Guards against SubNodes having been set to null, since the property is settable.
                if (node.SubNodes != null && node.SubNodes.Any())
                {
                    var found = FindNodeById(node.SubNodes, targetId);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
    }
}
