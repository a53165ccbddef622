/*
 * Maps a project service node to the entry kept in the recent-project list, copying its identity,
 * authorship and time fields and stamping the moment of opening.
 */
using System;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.DataService;

public static class ProjectRecordExtends
{
    /// <summary>
    /// The recent-project entry for a project opened from (or saved to) the archive at fullPath.
    /// </summary>
    public static ProjectRecord TransformProjectRecord(this ProjectServiceNode node, string fullPath)
    {
        // OpenTime is the local time of this call as 24-hour text, and ProjectType is the name of
        // the perspective enum value.
        return new ProjectRecord
        {
            ID = node.Key,
            Name = node.ProjectName,
            FullPath = fullPath,
            Version = node.Version,
            OpenTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            Image = node.ProjectImageFile,
            WorkDir = node.WorkDir,
            CreateTime = node.CreateTime,
            Creater = node.Creater,
            ModifyTime = node.ModifyTime,
            Modifier = node.Modifier,
            ProjectType = node.ProjectPerspective.ToString(),
        };
    }
}
