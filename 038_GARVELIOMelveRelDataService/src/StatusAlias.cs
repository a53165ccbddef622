// DataStorageService names the project state enum (ProjectServiceNode.Status) by the short name Status.
global using Status = MelveRel.AppFrame.Interface.ProjectStatus;
