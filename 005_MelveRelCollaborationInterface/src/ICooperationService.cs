using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;

namespace MelveRel.Collaboration.Interface
{
    /// <summary>
    /// 协同类型
    /// </summary>
    public enum CooperationObjectType
    {
        /// <summary>
        /// 产品数据
        /// </summary>
        Product,

        /// <summary>
        /// 719产品数据
        /// </summary>
        Item719,

        // Named by the parts that use them.
        File = 2,
        Project = 3
    }

    /// <summary>
    /// 协同服务接口，目前支持的设计类型为Item719和Product，若是product则实例化的为ProductionCollaborationService,
    /// item719则实例化的为Item719CollaborationService
    /// </summary>
    public interface ICooperationService
    {
        /// <summary>
        /// 设计类型定义
        /// </summary>
        CooperationObjectType CurrentCooperationType { get; }

        /// <summary>
        /// 当前用户，仅登录成功之后不为空
        /// </summary>
        UserModel CurrentUser { get; set; }

        /// <summary>
        /// 当前工作空间-仅用户登录成功之后不为空
        /// </summary>
        CollaborativeSpace CollaborativeSpace { get; set; }

        /// <summary>
        /// Project-level info that the service holds alongside CurrentUser and CollaborativeSpace.
        /// Its product library and secret fields are plain settable values, and nothing here
        /// validates them.
        /// </summary>
        ProjectAdditionalInfo ProjectAdditionalInfo { get; set; }

        /// <summary>
        /// 记录失败原因
        /// </summary>
        string ErrInfo { get; set; }

        /// <summary>
        /// 设置或获取服务器地址
        /// </summary>
        string ServerAddress { get; set; }

        /// <summary>
        /// 用户登录，若已登录则不做相应操作。默认仅登录一次-若是失败可手动再次登录
        /// </summary>
        /// <returns></returns>
        Task<bool> Login(bool isAgain = false);

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns></returns>
        Task<bool> Quit();

        /// <summary>
        /// 查询所有项目
        /// </summary>
        /// <returns></returns>
        Task<List<ProjectInstance>> FindAllProject();

        /// <summary>
        /// 打开团队工程-且打开的是工程树节点
        /// </summary>
        /// <param name="isOpen">true: 打开团队工程树结构联机；false: 团队工程树结构离线模式打开</param>
        /// <returns></returns>
        Task<Tuple<string,bool>> OpenTeamProjectTree(bool isOpen);

        /// <summary>
        /// 团队工程打开,
        /// 树结构联机模式打开
        /// </summary>
        /// <param name="projectId">Guid id</param>
        /// <param name="isUsed"></param>
        /// <returns></returns>
        Task<Tuple<ProjectInstance, List<TreeNodeNameEntity>>> OpenTeamProject(string projectId, bool isUsed);
        /// <summary>
        /// 版本转换打开方法
        /// </summary>
        /// <param name="IterationId"></param>
        /// <returns></returns>
        Task<Tuple<ProjectInstance, List<TreeNodeNameEntity>>> OpenTeamProjectByIteration(string IterationId);

        /// <summary>
        /// 加载引用工程
        /// </summary>
        /// <param name="projectId">工程id</param>
        /// <returns></returns>
        Task<ProjectInstance> LoadRefTeamProject(string projectId);

        /// <summary>
        /// 获取工程树实例
        /// </summary>
        /// <param name="prjKey">工程id</param>
        /// <param name="businessIds">业务id列表</param>
        /// <returns></returns>
        Task<Tuple<ProjectInstance, List<TreeNodeNameEntity>>> GetTeamProjectInstance(string prjKey, List<string> businessIds = null);

        /// <summary>
        /// 查询对应工程下的所有业务
        /// </summary>
        /// <param name="prjKey">工程id</param>
        /// <returns></returns>
        Task<List<BusinessModel>> FindAllBusiness(string prjKey);

        /// <summary>
        /// 查询对应工程下的可编辑的业务
        /// </summary>
        /// <param name="prjKey">工程id</param>
        /// <returns></returns>
        Task<List<BusinessModel>> FindEditableBusinessBy(string prjKey);

        /// <summary>
        /// 查找对应业务
        /// len判断实例是否有效 此处处理碰到事务错误
        /// </summary>
        /// <param name="prjKey">工程Key，指的是工程实例Key</param>
        /// <param name="pkgKey">业务Key，指的是业务实例的Key</param>
        /// <returns></returns>
        Task<BusinessModel> FindBusinessBy(string prjKey, string pkgKey);

        /// <summary>
        /// 判断业务的内容是否发生变化
        /// </summary>
        /// <param name="model">业务实例</param>
        /// <returns>true 相同；false 不相同</returns>
        Task<bool> IsEqual(BusinessModel model);

        /// <summary>
        /// 创建团队工程模型
        /// </summary>
        /// <returns></returns>
        Task<ProjectInstance> OpenCreateTeamProjectForm();

        /// <summary>
        /// 创建团队工程
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        Task<bool> CreateTeamProject(ProjectInstance instance);

        /// <summary>
        /// 转为团队工程窗口
        /// </summary>
        /// <param name="prjName"></param>
        /// <param name="perspective"></param>
        /// <returns></returns>
        Task<ProjectInstance> OpenTransferToTeamProject(string prjName, ProjectPerspective perspective);

        /// <summary>
        /// 变更内核操作
        /// </summary>
        /// <param name="isLock"></param>
        /// <param name="lockEnable"></param>
        /// <returns></returns>
        Task<Tuple<bool, bool, string>> OpenChangeSpecification(bool isLock = true, bool lockEnable = true);

        /// <summary>
        /// 删除团队工程-外面的删除接口包含closeprj, 所以此处不再调用
        /// </summary>
        /// <param name="prjKey">工程id</param>
        /// <returns></returns>
        Task<bool> DeleteTeamProject(string prjKey);

        /// <summary>
        /// 提交专业工程-更新专业工程的提交接口
        /// 打开的工程树中跟业务相关的内容，查询对应工程实例中所有的业务-对应业务表中的修订
        /// 以及包是否发生变化，若是发生变化则需要加入实例列表中
        /// 1、把工程实例信息提交，包数据提交，修订表提交，都放在同一个事务中
        /// 2、提交的部分跟之前一样
        /// 3、原来版本包的状态从OPEN变为IN，修订表中对应包ID的revision设为0，type设置为SVN_REVISION_WC，value为对应版本
        /// 4、相关业务虽然没有修改，包产生了变化也放在提交列表里面
        /// 5、仅工程产生了变化关联业务表不动
        /// 6、无变化则不提交
        /// 7、提交是修改了工程的负责人
        /// </summary>
        /// <param name="view">提交的数据</param>
        /// <param name="entities">工程树实体，为null则获取一次</param>
        ///  <param name="isAutoUnlock">false:不自动解锁</param>
        ///<returns></returns>
        Task<bool> SubmitTeamProject(PendingDataView view, List<TreeNodeNameEntity> entities, bool isAutoUnlock = true);

        /// <summary>
        /// 解锁团队工程操作，是按照工程id解锁，包括业务模型，span，包合集等，接入的的team projecet 解锁
        /// 并发事务处理逻辑
        /// </summary>
        /// <param name="prjKey">工程ID</param>
        /// <returns></returns>
        Task<bool> UnLockTeamProject(string prjKey);

        /// <summary>
        /// 解锁指定数据
        /// 异常捕捉
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        Task<bool> UnLockData(string prjKey, string dataId);

        /// <summary>
        /// 查询加锁列表
        /// 解决存储的两个时间修订为当前时间
        /// </summary>
        /// <param name="prjKey">工程ID</param>
        /// <returns></returns>
        Task<List<LockingInfo>> FindAllLockingInfo(string prjKey);

        /// <summary>
        /// try pkg加锁，并记录加锁信息：先判断有没有工程的锁，如果有，就能操作业务，返回true;没有的话，判断有没有业务的锁，有业务的锁，不能加包锁，为false
        /// 只有写操作才会加锁
        /// </summary>
        /// <param name="prjKeyOrpkgKey">工程key或包的key</param>
        /// <param name="dataId">想要加锁的业务id或包id</param>
        /// <returns></returns>
        Task<(bool, LockingInfo)> TryLock(string prjKeyOrpkgKey, string dataId, bool isLockChild = false);

        /// <summary>
        /// 异常捕捉并记录
        /// 插入加锁信息到data_item
        /// </summary>
        /// <param name="prjKeyOrpkgKey">工程id或包id</param>
        /// <param name="dataId">加锁数据id</param>
        /// <returns></returns>
        Task<bool> TryInsertLockData(string prjKeyOrpkgKey, string dataId);

        /// <summary>
        /// 对模型打标操作
        /// </summary>
        /// <param name="prjKey">工程key</param>
        /// <param name="specification">内核描述</param>
        /// <returns></returns>
        Task<bool> TryMarkSpecification(string prjKey, string specification);

        /// <summary>
        /// 查询所有工作空间
        /// </summary>
        /// <returns></returns>
        List<CollaborativeSpace> FindAllCollaborativeSpaces();

        /// <summary>
        /// 查询对应工作空间-本质上工作空间就是用户组，根据用户去调接口查询组信息
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        Task<UserModel> FindUserBy(UserModel user);

        /// <summary>
        /// 转为工程
        /// </summary>
        /// <param name="projectInstance"></param>
        /// <param name="entities"></param>
        /// <returns></returns>
        Task<bool> TurnToTeamProject(ProjectInstance projectInstance, List<TreeNodeNameEntity> entities = null);

        /// <summary>
        /// 服务端配置
        /// </summary>
        void ServerConfig();

        /// <summary>
        /// 工程权限设置，要有当前业务接口判断
        /// </summary>
        /// <param name="prjKey">工程id</param>
        /// <param name="pkgID">包id</param>
        void AuthorityConfig(string prjKey, string pkgID = "");


        /// <summary>
        /// 更新工程权限显示
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="pkgKey"></param>
        /// <returns></returns>
        bool TryTransformAuthority(string prjKey, string pkgKey);


        /// <summary>
        /// 修改登录用户虚实体信息
        /// </summary>
        /// <returns></returns>
        Task<bool> ModifyLoginUserInfo();

        /// <summary>
        /// 判读是否有修改当前业务或者包信息权限
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="pkgKey"></param>
        /// <returns></returns>
        Task<bool> IsHaveEditAuthority(string prjKey, string pkgKey);

        /// <summary>
        /// 判读是否由数据迁移权限
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="pkgKey"></param>
        /// <returns></returns>
        Task<bool> IsHaveTransferAuthority(string prjKey, string pkgKey);

        /// <summary>
        /// 查询协同服务配置权限
        /// </summary>
        /// <param name="prjKey"></param>
        /// <returns></returns>
        Task<bool> IsHaveConfigAuthority(string prjKey);

        /// <summary>
        /// 导入团队工程
        /// </summary>
        /// <returns></returns>
        string ImportTeamProject();

        /// <summary>
        /// 检查当前用户是否在线
        /// </summary>
        /// <returns></returns>
        bool CheckCurrentUserOnline();

        /// <summary>
        /// 重新加载业务，已经打开的保留，未打开的不管
        /// </summary>
        /// <param name="projectService"></param>
        /// <param name="openedBusinessIds"></param>
        /// <returns></returns>
        List<BusinessModel> ReloadBusinesses(ProjectServiceNode projectService,List<string> openedBusinessIds);

        /// <summary>
        /// 检查是否可以连接到服务器
        /// </summary>
        /// <returns></returns>
        bool CheckServerConnect();

        /// <summary>
        /// 获取编辑权限
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="pkgKey"></param>
        /// <returns></returns>
        int GetDataPermission(string prjKey, string pkgKey);

        /// <summary>
        ///  判断各后台是否已经登陆
        /// </summary>
        /// <returns></returns>
        Task<bool> IsOnline();

        /// <summary>
        /// 获取所有的工作空间
        /// </summary>
        /// <returns></returns>
        Task<List<CollaborativeSpace>> GetAllTeam();

        /// <summary>
        /// 检查当前工程名是否已被使用
        /// </summary>
        /// <param name="name"></param>
        /// <param name="space"></param>
        /// <returns></returns>
        Task<bool> CheckProjectName(string name, CollaborativeSpace space);

        /// <summary>
        /// 设置包权限
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="packageItem"></param>
        /// <returns></returns>
        bool SetPackagePermission(string prjKey, DataItem packageItem);

        /// <summary>
        /// 是否有对应包修改的权限
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="pkgKey"></param>
        /// <returns></returns>
        Task<bool> IsHaveEditPackagePermission(string prjKey, string pkgKey);

        /// <summary>
        /// 获取所有的便签
        /// </summary>
        /// <param name="prjKey"></param>
        /// <returns></returns>
        Task<List<CooperationNoteModel>> FindAllNotes(string prjKey);

        /// <summary>
        /// 创建一个新的便签
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<CooperationNoteModel> CreateNewNote(CooperationNoteModel model);

        /// <summary>
        /// 删除指定便签
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> DeleteNote(string id);

        /// <summary>
        /// 获取所有的用户
        /// </summary>
        /// <returns></returns>
        Task<List<CooperationUserModel>> FindAllUsers();

        /// <summary>
        /// 检查当前节点是否有自引用以及对象被其他包引用
        /// </summary>
        /// <param name="projectId">工程ID</param>
        /// <param name="dataId">数据ID</param>
        /// <returns></returns>
        Task<bool> CheckCanRemove(string projectId, string dataId);

        /// <summary>
        /// 查找工程下某个包内的所有对象的背影列表
        /// </summary>
        /// <param name="projectId">工程ID</param>
        /// <param name="dataId">包ID</param>
        /// <returns></returns>
        List<DataItem> GetAllDataItemsByOwner(string projectId,string dataId);

        /// <summary>
        /// 创建一个新的参考文件
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<CooperationProjectReferFileModel> CreateProjectReferFile(CooperationProjectReferFileModel model);

        /// <summary>
        /// 查找当前工程下的所有参考文件
        /// </summary>
        /// <param name="prjKey"></param>
        /// <returns></returns>
        Task<List<CooperationProjectReferFileModel>> FindProjectReferFiles(string prjKey);

        /// <summary>
        /// 删除指定的参考文件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool DeleteProjectReferFile(string id);

        /// <summary>
        /// 删除参考文件(为了线程安全)
        /// </summary>
        /// <param name="prjKey"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        Task<bool> DeleteProjectReferFile(string prjKey, string key);

        /// <summary>
        /// 创建一个分系统工程
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        CooperationSubsystemProjectModel CreateSubsystemProject(CooperationSubsystemProjectModel model);

        /// <summary>
        /// 查找当前工程下的所有分系统工程
        /// </summary>
        /// <param name="prjKey"></param>
        /// <returns></returns>
        List<CooperationSubsystemProjectModel> FindSubsystemProjects(string prjKey);

        /// <summary>
        /// 删除指定的分系统工程
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool DeleteSubsystemProject(string id);

        /// <summary>
        /// 工程任务分配
        /// </summary>
        void AllocationProject(string prjKey);

        /// <summary>
        /// 审批管理
        /// </summary>
        void ApplyManagement();

        /// <summary>
        /// 日志管理
        /// </summary>
        void LogManagement();

        /// <summary>
        /// 当前工程的当前版本，是否更改过
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<bool> IsDataChangeByUser(string projectId);

        /// <summary>
        /// 历史追溯
        /// 生成所有历程列表，对比是删除，还是增加
        /// 迁移后名字也可能有变化
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="projectName"></param>
        Task<Tuple<string, int>> HistoricalTracing(string projectId, string projectName);

        /// <summary>
        /// 指标分析
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="ids"></param>
        void DataAnalysis(string projectId, List<string> ids);

        /// <summary>
        /// 编辑分支
        /// </summary>
        /// <param name="projectId"></param>
        void EditBranches(string projectId, string projectName);

        /// <summary>
        /// 版本对比
        /// 生成所有历程列表，文件夹下面增加删除
        /// 模型转PMI\Span\Avatar树要有不一致项
        /// </summary>
        /// <param name="projectId"></param>
        Task<ProjectInstance> BranchCompare(string projectId, string projectName);

        /// <summary>
        /// 版本合并
        /// </summary>
        /// <param name="projectId"></param>
        Task<Tuple<ProjectInstance, ProjectInstance>> BranchMerge(string projectId, string projectName);

        /// <summary>
        /// 版本恢复，适配旧拆分快照
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<bool> VersionRestoreByIterationId(string projectId, string IterationId);
    }
}
