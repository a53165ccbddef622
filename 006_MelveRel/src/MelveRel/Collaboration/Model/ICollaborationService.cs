using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using MagicOnion;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// Every member is a MagicOnion unary remote call shared by client and server. Both sides must
    /// build against the same interface, method names must stay unique because overloads are not
    /// allowed, and every parameter and result type must be MessagePack-serializable.
    /// </summary>
    public interface ICollaborationService : IService<ICollaborationService>
    {

        #region 登录相关

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryLogIn(string applicationId, string userName, string password);

        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryLogOut(string userCode);

        #endregion

        #region 用户相关

        /// <summary>
        /// 添加一个用户记录
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationUserModel>> TryCreateNewUser(string userCode, CooperationUserModel model);

        /// <summary>
        /// 添加一个用户记录
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationUserModel>> TryCreateNewUserBy(UserInfo info);

        /// <summary>
        /// 更新一条用户
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdateUser(string userCode, CooperationUserModel model);

        /// <summary>
        /// 更新一条用户
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdateUserBy(UserInfo info);

        /// <summary>
        /// 能返回一个布尔说明记录是否删除
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteUser( string userCode,string id);

        /// <summary>
        /// 获取所有的用户
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationUserModel>>> TryGetAllUsers(string userCode);
        #endregion

        #region 在线用户相关
        /// <summary>
        /// 添加一个用户在线记录
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationUserOnlineModel>> TryCreateOnlineUser(string userCode, CooperationUserOnlineModel model);
        /// <summary>
        /// 获取所有的在线用户
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationUserOnlineModel>>> TryGetAllOnlineUsers(string userCode);

        /// <summary>
        /// Returns a bare bool instead of a CooperationResult, so the caller gets no message or
        /// flag explaining why the answer is false.
        /// </summary>
        UnaryResult<bool> IsOnline(string userCode);
        /// <summary>
        /// 删除一个用户在线记录
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteOnlineUser(string userCode, string account);

        #endregion

        #region 组织信息
        /// <summary>
        /// 增加一个团队
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationTeamModel>> TryCreateNewTeam(string userCode, CooperationTeamModel model);

        /// <summary>
        /// 能返回一个布尔说明记录是否删除
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteTeam( string userCode,string id);

        /// <summary>
        /// 获取团队列表
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationTeamModel>>> TryGetAllTeam(string userCode);

        /// <summary>
        /// 更新一条团队信息
        /// </summary>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdateTeam(string userCode, CooperationTeamModel model);
        #endregion

        #region 用户团队关系

        /// <summary>
        /// 添加一个组织成员关系
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationTeamUserRelationModel>> TryCreateNewTeamUserRel(string userCode, CooperationTeamUserRelationModel model);

        /// <summary>
        /// 能返回一个布尔说明记录是否删除
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteTeamUserRel( string userCode,string id);

        /// <summary>
        /// 更新一条组织成员关系
        /// </summary>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdateTeamUserRel(string userCode, CooperationTeamUserRelationModel model);

        /// <summary>
        /// 获取所有的组织成员关系列表
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationTeamUserRelationModel>>> TryGetAllTeamUserRelations(string userCode);

        #endregion

        #region 协作空间

        /// <summary>
        /// 新建一个协作空间
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="spaceName"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CollaborativeSpaceModel>> TryCreateNewSpace(string userCode, string spaceName);

        /// <summary>
        /// 获取空间列表
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CollaborativeSpaceModel>>> TryGetAllSpaces(string userCode);

        /// <summary>
        /// 修改空间名称
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdateSpace(string userCode,CollaborativeSpaceModel model);
        /// <summary>
        /// 删除空间
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="spaceId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteSpace(string userCode, string spaceId);

        #endregion

        #region 项目
        /// <summary>
        /// 获取全部项目的状态
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationProjectModel>>> TryGetAllProjects(string userCode);

        /// <summary>
        /// 获取所有已删除的项目的状态
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationProjectModel>>> TryGetAllDeletedProjects(string userCode);

        /// <summary>
        /// 获取项目权限
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationPermissionModel>>> TryGetPermissions(string userCode, string spaceId, string projectId);

        /// <summary>
        /// 删除项目权限
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeletePermissions(string userCode, string projectId,string permissionId);


        /// <summary>
        /// 更新项目的权限
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdatePermission(string userCode, CooperationPermissionModel model);


        /// <summary>
        /// 批量执行项目权限
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="inserts"></param>
        /// <param name="updates"></param>
        /// <param name="deletes"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> BatchExecutePermission(string userCode,List<CooperationPermissionModel> inserts,List<CooperationPermissionModel> updates,List<CooperationPermissionModel> deletes);

        /// <summary>
        /// 获取项目实例
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<ProjectInstance>> TryGetProjectData(string userCode, string projectId);


        /// <summary>
        /// Returns the project as a ProjectByte payload, unlike TryGetProjectData, which returns a
        /// ProjectInstance. Callers that omit isUsed send false.
        /// </summary>
        UnaryResult<CooperationResult<ProjectByte>> TryGetProjectInstance(string userCode, string projectId,bool isUsed = false);

        /// <summary>
        /// 获取项目实例
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<ProjectInstance>> TryGetRefProjectData(string userCode, string projectId);

        /// <summary>
        /// 获取上传数据包
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<BusinessModel>>> TryGetPackageDatas(string userCode, string projectId);

        /// <summary>
        /// 获取数据包
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <param name="pkgId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<BusinessModel>> TryGetBusinessData(string userCode, string projectId, string pkgId);

        /// <summary>
        /// 获取子节点的全部数据
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<BusinessByte>> TryGetAllDataItemsByOwner(string userCode, string projectId, string dataId);


        /// <summary>
        /// 获取节点数据
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<DataItem>> TryGetDataItem(string userCode, string projectId, string dataId);


        /// <summary>
        /// 校验是否能移除模型
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> CheckCanRemove(string userCode, string projectId, string dataId);

        /// <summary>
        /// 新建项目
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectName"></param>
        /// <param name="spaceId"></param>
        /// <returns></returns>

        UnaryResult<CooperationResult<ProjectInstance>> TryCreateNewProject(string userCode,string projectName, string spaceId);

        /// <summary>
        /// 删除项目
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteProject( string userCode, string projectId);

        /// <summary>
        /// 恢复已删除的项目
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryRestoreProject(string userCode, string projectId);

        /// <summary>
        /// 修改项目状态
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdateProject(string userCode, CooperationProjectModel model);

        /// <summary>
        /// 上传新项目
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="project"></param>
        /// <param name="spaceId"></param>
        /// <param name="isNewProId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<ProjectInstance>> TryUploadNewProject(string userCode, ProjectInstance project, string spaceId,bool isNewProId=false);

        /// <summary>
        /// 上传项目的序列化实例
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="project"></param>
        /// <param name="isNewProId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUploadProjectInstance(string userCode, byte[] project,string spaceId,List<TreeNodeNameEntity> entities,AdditionalInfo additional, bool isNewProId=false);

        /// <summary>
        /// 签出图文件
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="packageIds"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<BusinessModel>>> TryCheckOutPackageData(string userCode, string[] packageIds);

        /// <summary>
        /// 锁定模型
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="packageId"></param>
        /// <param name="dataID"></param>
        /// <param name="isLockChild"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryLockData(string userCode, string packageId, string dataID, bool isLockChild);

        /// <summary>
        /// 插入锁定数据
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="packageId"></param>
        /// <param name="dataId"></param>
        /// <param name="isLockChild"></param>
        /// <returns></returns>
        UnaryResult<bool> TryInsertLockData(string userCode, string packageId, string dataId, bool isLockChild);

        /// <summary>
        /// 签入图文件
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="view"></param>
        /// <param name="entities"></param>
        /// <param name="isAutoUnlocked"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryCheckInPackageData(string userCode,PendingDataView view, bool isAutoUnlocked = false, List<TreeNodeNameEntity> entities=null);

        /// <summary>
        /// 解锁当前数据
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUnLockData(string userCode, string projectId, string dataId);

        /// <summary>
        /// 获取全部锁定数据
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationDataLockModel>>> TryGetAllLockDatas(string userCode, string projectId);

        /// <summary>
        /// 释放当前用户全部的锁定模型
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryReleaseAllLockDatas(string userCode,string projectId);

        /// <summary>
        /// 获取全部模板
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationTemplateModel>>> TryGetAllTemplates(string userCode);


        /// <summary>
        /// 获取模版项目实例
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="templateId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<ProjectInstance>> TryGetTemplateProjectData(string userCode, string templateId);

        #endregion

        #region 操作记录

        /// <summary>
        /// 添加一条记录
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationOperationLogModel>> TryCreateOperationLog(string userCode, CooperationOperationLogModel model);

        /// <summary>
        /// 更新一个操作记录
        /// </summary>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUpdateOperationLog(string userCode, CooperationOperationLogModel model);

        /// <summary>
        /// 获取全部操作记录
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectID"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationOperationLogModel>>> TryGetOperationLogs(string userCode, string projectID);
        #endregion
       
        #region 图文件权限

        /// <summary>
        /// 获取全部图文件权限
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationPackagePermissionModel>>> TryGetAllPackagePermissions(string userCode);

        /// <summary>
        /// 添加一条记录
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationPackagePermissionModel>> TryCreateNewPackagePermission(string userCode, CooperationPackagePermissionModel model);

        /// <summary>
        /// Takes no userCode, so whatever identifies the caller has to travel inside
        /// PackagePermissionInfo.
        /// </summary>
        UnaryResult<CooperationResult> TryUpdatePackagePermission(PackagePermissionInfo info);

        #endregion

        #region 备忘
        /// <summary>
        /// 获取全部备忘
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationNoteModel>>> TryGetAllNotes(string userCode);

        /// <summary>
        /// 添加一条记录
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationNoteModel>> TryCreateNewNote(string userCode, CooperationNoteModel model);


        /// <summary>
        /// 删除备忘
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteNote(string userCode, string id);

        #endregion

        #region 交付物
        /// <summary>
        /// 新增交付物
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationProjectReferFileModel>> TryCreateProjectReferFile(string userCode, CooperationProjectReferFileModel model);

        /// <summary>
        /// 获取全部交付物
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectID"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<List<CooperationProjectReferFileModel>>> TryGetProjectReferFiles(string userCode, string projectID);

        /// <summary>
        /// Deletes one deliverable record by its own id. TryDeleteProjectReferFile below targets it
        /// by project id plus key instead.
        /// </summary>
        UnaryResult<CooperationResult> TryDeleteProjectReferFileById(string userCode, string id);
        /// <summary>
        /// 删除交付物
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteProjectReferFile(string userCode, string projectId, string key);


        /// <summary>
        /// Subsystem project records share the deliverable region and follow the same create, list
        /// by project, delete by id pattern.
        /// </summary>
        UnaryResult<CooperationResult<CooperationSubsystemProjectModel>> TryCreateSubsystemProject(string userCode, CooperationSubsystemProjectModel model);
        /// <summary>
        /// Lists the subsystem project records that belong to the given project id.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationSubsystemProjectModel>>> TryGetSubsystemProjects(string userCode, string projectID);
        /// <summary>
        /// Deletes one subsystem project record by its own id.
        /// </summary>
        UnaryResult<CooperationResult> TryDeleteSubsystemProjectById(string userCode, string id);



        #endregion

        #region 分支
        /// <summary>
        /// The created branch comes back in the result, so the caller can read any values the
        /// server filled in.
        /// </summary>
        UnaryResult<CooperationResult<CooperationBranchModel>> TryCreateBranch(string userCode, CooperationBranchModel model);
        /// <summary>
        /// Returns branches across all projects. TryGetBranchs narrows the list to one project id.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationBranchModel>>> TryGetAllBranchs(string userCode);
        /// <summary>
        /// Lists the branches of one project.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationBranchModel>>> TryGetBranchs(string userCode, string projectID);
        /// <summary>
        /// Same project filter as TryGetBranchs, but restricted to the main line.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationBranchModel>>> TryGetBranchsByMainLine(string userCode, string projectID);
        /// <summary>
        /// Deletes a single branch record by id.
        /// </summary>
        UnaryResult<CooperationResult> TryDeleteBranchById(string userCode, string id);


        /// <summary>
        /// Branch, revision and iteration form three levels. A revision is listed by its branchId
        /// and an iteration by its revisionId.
        /// </summary>
        UnaryResult<CooperationResult<CooperationRevisionModel>> TryCreateRevision(string userCode, CooperationRevisionModel model);
        /// <summary>
        /// Filters revisions by branch id, not by project id.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationRevisionModel>>> TryGetRevisions(string userCode, string branchId);
        /// <summary>
        /// Same records as TryGetRevisions, filtered by project instead of by branch.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationRevisionModel>>> TryGetRevisionsByProjectId(string userCode, string projectId);
        /// <summary>
        /// Returns only the revisions on the project's main line.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationRevisionModel>>> TryGetRevisionsByMainLine(string userCode, string projectId);
        /// <summary>
        /// Deletes a single revision record by id.
        /// </summary>
        UnaryResult<CooperationResult> TryDeleteRevisionById(string userCode, string id);

        /// <summary>
        /// The created iteration comes back in the result, so the caller can read any values the
        /// server filled in.
        /// </summary>
        UnaryResult<CooperationResult<CooperationIterationModel>> TryCreateIteration(string userCode, CooperationIterationModel model);
        /// <summary>
        /// Filters iterations by revision id.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationIterationModel>>> TryGetIterations(string userCode, string revisionId);
        /// <summary>
        /// Same records as TryGetIterations, filtered by project instead of by revision.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationIterationModel>>> TryGetIterationsByProjectId(string userCode, string projectId);
        /// <summary>
        /// Returns only the iterations on the project's main line.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationIterationModel>>> TryGetIterationsByMainLine(string userCode, string projectId);
        /// <summary>
        /// Deletes a single iteration record by id.
        /// </summary>
        UnaryResult<CooperationResult> TryDeleteIterationById(string userCode, string id);

        /// <summary>
        /// Takes only the project id, with no branch model, so the server decides what the first
        /// branch contains.
        /// </summary>
        UnaryResult<CooperationResult> TryCreateFirstBranch(string userCode, string projectId);

        /// <summary>
        /// Unlike TryCreateBranch, this takes a full ProjectInstance and the iteration to branch
        /// from, not a prepared branch record.
        /// </summary>
        UnaryResult<CooperationResult> CreateBranch(string userCode, ProjectInstance project, string iterationId, BranchAdditional additional);

        /// <summary>
        /// Starts a revision from an existing iteration, with extra data supplied through
        /// BranchAdditional.
        /// </summary>
        UnaryResult<CooperationResult> CreateRevision(string userCode, string iterationId, BranchAdditional additional);

        /// <summary>
        /// Creates an iteration from a plain comment string. Only a success flag comes back, so
        /// call GetLastIteration to read the new record.
        /// </summary>
        UnaryResult<CooperationResult> CreateIteration(string userCode, string projectId, string comment);
        /// <summary>
        /// Returns one iteration record for the project, the latest one by the method's name.
        /// </summary>
        UnaryResult<CooperationResult<CooperationIterationModel>> GetLastIteration(string userCode, string projectId);
        #endregion


        #region App
        /// <summary>
        /// 根据条件获取项目
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<CooperationProjectModel>> TryGetProjectById(string userCode, string projectId);


        
        /// <summary>
        /// Returns a ProjectServiceNode for the project instead of the project record.
        /// </summary>
        UnaryResult<CooperationResult<ProjectServiceNode>> TryGetProjectServiceNode(string userCode, string projectId);


        /// <summary>
        /// 判断本次task是否有增删改操作
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> IsDataChangeByUser(string userCode, string projectId);


        
        /// <summary>
        /// 获取指定版本的项目
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="iterationId"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<ProjectByte>> GetProjectInstanceByIteration(string userCode, string iterationId);


        /// <summary>
        /// Restores the given project to the state of the named iteration. Only a result flag comes
        /// back, with no project data.
        /// </summary>
        UnaryResult<CooperationResult> VersionRestoreByIterationId(string userCode, string projectId, string iterationId);


       /// <summary>
       /// Takes a list of ids in one call instead of a single id and returns a list of analysis
       /// results.
       /// </summary>
       UnaryResult<CooperationResult<List<DataAnalysisModel>>> GetDataAnalysis(string userCode, string projectId, List<string> ids);

       
        #endregion


        #region 部门
        /// <summary>
        /// Department calls follow the same shape as the team calls: list all, create (returning
        /// the record), update and delete by id.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationDepartmentModel>>> TryGetAllDepartments(string userCode);
        /// <summary>
        /// Returns the created department record in the result.
        /// </summary>
        UnaryResult<CooperationResult<CooperationDepartmentModel>> TryCreateDepartment(string userCode, CooperationDepartmentModel model);
        /// <summary>
        /// Only a result flag comes back, not the updated record.
        /// </summary>
        UnaryResult<CooperationResult> TryUpdateDepartment(string userCode, CooperationDepartmentModel model);
        /// <summary>
        /// Deletes a department by its id.
        /// </summary>
        UnaryResult<CooperationResult> TryDeleteDepartment(string userCode, string id);

        #endregion



        #region Modelib
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> ModelibTryLogIn(string userName,string password);
        /// <summary>
        /// The Modelib calls take no userCode, so they run without the caller identity used by the
        /// rest of this contract.
        /// </summary>
        UnaryResult<CooperationResult<ModelibAccessConfig>> TryGetModelibServerAccessConfig();
        /// <summary>
        /// Reads the whole Modelib data set in one call.
        /// </summary>
        UnaryResult<CooperationResult<ModelibDatas>> TryGetModelibDatas();
        /// <summary>
        /// Sends the whole access config object in one call.
        /// </summary>
        UnaryResult<CooperationResult> TryUpdateModelibAccessConfig(ModelibAccessConfig config);
        /// <summary>
        /// Sends the whole Modelib data set in one call.
        /// </summary>
        UnaryResult<CooperationResult> TryUpdateModelibDatas(ModelibDatas datas);

        /// <summary>
        /// 进行台账授权
        /// </summary>
        /// <param name="password"></param>
        /// <param name="macs"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryAccess(string password, List<string> macs);

        /// <summary>
        /// 删除文件 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryDeleteFile(string fileName);

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> TryUploadFile(ModelibFileInfo data);

        /// <summary>
        /// 下载文件，只能下载一次，下载后，MongoDB上对应的数据文件会被移除
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult<ModelibFileInfo>> TryDownloadFile(string fileName);

        #endregion


        #region 批量执行
        /// <summary>
        /// 批量执行任务
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="inserts"></param>
        /// <param name="updates"></param>
        /// <param name="deletes"></param>
        /// <returns></returns>
        UnaryResult<CooperationResult> BatchExecute(string userCode,List<object> inserts,List<object> updates,List<object> deletes);

        #endregion

        #region 操作审批
        /// <summary>
        /// Returns every operation request visible to this user, with no project filter.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationOperationApplyModel>>> TryGetAllOperationApplys(string userCode);

        /// <summary>
        /// Request details are fetched as a separate flat list, not nested inside each request.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationOperationApplyDetailModel>>> TryGetAllOperationApplyDetails(string userCode);
        #endregion

        #region RBAC

        /// <summary>
        /// Returns a single permission record for a space, not a list like the project-level
        /// TryGetPermissions.
        /// </summary>
        UnaryResult<CooperationResult<CooperationPermissionModel>> TryGetSpacePermission(string userCode, string spaceId);


        /// <summary>
        /// Lists all roles.
        /// </summary>
        UnaryResult<CooperationResult<List<CooperationRoleModel>>> TryGetAllRoles(string userCode);

        /// <summary>
        /// Returns the created role record in the result.
        /// </summary>
        UnaryResult<CooperationResult<CooperationRoleModel>> TryCreateNewRole(string userCode, CooperationRoleModel model);

        /// <summary>
        /// Deletes a role by its id.
        /// </summary>
        UnaryResult<CooperationResult> TryDeleteRole(string userCode, string id);

        /// <summary>
        /// Only a result flag comes back, not the updated role.
        /// </summary>
        UnaryResult<CooperationResult> TryUpdateRole(string userCode, CooperationRoleModel model);
        #endregion

    }
}
