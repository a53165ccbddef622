/*
 * Handles the project lifecycle requests open, create, save and close, each returning an
 * ApiResponse. Open and create go to DataAcquisitionService and take a file path rather than a
 * project id. Save and close first require the request's projectId to equal the Key of the project
 * loaded in DataStorageService, returning 1001 otherwise. Close is run on the Avalonia UI thread
 * through the main window's operations. Every handler turns an exception into a 500 response
 * carrying its message, and open, create and save also write it to APISysLog.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Threading;
using MediatR;
using Newtonsoft.Json;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.API.Handlers;

public class OpenProjectHandlers : IRequestHandler<OpenProjectCommand, ApiResponse<string>>
{
    public async Task<ApiResponse<string>> Handle(OpenProjectCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // OpenProject answers with JSON text, not an object, so it is parsed below. Malformed
            // JSON throws and ends in the 500 response.
            string msg = await DataAcquisitionService.Instance().OpenProject(request.path, string.Empty, string.Empty);
            var result = JsonConvert.DeserializeObject<OrmReqResult>(msg);
            // Deserializing the JSON literal null yields null, which takes the else branch: code
            // 1007 with no message.
            if (result != null)
            {
                //成功
                if (result.code == 200)
                {
                    // The payload is sent back as text through ToString. A null data throws and is
                    // reported as 500.
                    return await Task.FromResult(ApiResponse<string>.Success(result.data.ToString() , "success"));
                }
                else
                {
                    // Any code other than 200 forwards the service's own message under 1007.
                    return await Task.FromResult(ApiResponse<string>.Error(result.message, 1007));
                }
            }
            else
            {
                return await Task.FromResult(ApiResponse<string>.Error("", 1007));
            }
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, "OpenProject 错误: " + ex.Message);
            return await Task.FromResult(ApiResponse<string>.Error("打开工程异常:" + ex.Message, 500));
        }
    }
}

public class CreateProjectHandlers : IRequestHandler<CreateProjectCommand, ApiResponse<bool>>
{
    public async Task<ApiResponse<bool>> Handle(CreateProjectCommand request, CancellationToken cancellationToken)
    {
        try
        {
            bool rt = DataAcquisitionService.Instance().CreateProject(new CreateProjectDto
            {
                ProjectName = request.name, ProjectPath = request.path, ProjectType = request.projectType
            });
            if (rt)
            {
                // After creating, the project is opened by combining the folder and name. For
                // example, path "/data" and name "demo" open "/data/demo.garvelio".
                DataAcquisitionService.Instance().OpenProject(Path.Combine(request.path, request.name + ".garvelio"),
                    string.Empty , string.Empty);
                // Success is reported whenever CreateProject returned true.
                return await Task.FromResult(ApiResponse<bool>.Success(true , "success"));
            }
            else
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", 1006));
            }
           
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, "CreateProject 错误: " + ex.Message);
            return await Task.FromResult(ApiResponse<bool>.Error("新建工程异常:" + ex.Message, 500));
        }
    }
}

public class SaveProjectHandlers : IRequestHandler<SaveProjectCommand, ApiResponse<bool>>
{
    public async Task<ApiResponse<bool>> Handle(SaveProjectCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Saving is limited to the project that is currently loaded. A stale or foreign
            // projectId gets 1001.
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
            }

            bool rt = DataStorageService.Instance().SaveProjectData(true);
            if (rt)
            {
                // The project status is set to AllSaved only after a true result. A false result
                // leaves the status unchanged and returns 1005.
                GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.AllSaved);
                return await Task.FromResult(ApiResponse<bool>.Success(true , "success"));
            }
            else
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", 1005));
            }
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, "SaveProject 错误: " + ex.Message);
            return await Task.FromResult(ApiResponse<bool>.Error("保存工程异常:" + ex.Message, 500));
        }
    }
}

public class CloseProjectHandlers : IRequestHandler<CloseProjectCommand, ApiResponse<bool>>
{
    public async Task<ApiResponse<bool>> Handle(CloseProjectCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", 1001));
            }

            // Avalonia UI objects must be used from the UI thread, so CloseProject is dispatched
            // there. Awaiting the dispatcher task yields CloseProject's bool, and an exception
            // thrown there is rethrown here.
            var p = await Dispatcher.UIThread.InvokeAsync(
                async () => await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(false, false));
            if (p)
            {
                
                return await Task.FromResult(ApiResponse<bool>.Success(true , "success"));
            }
            else
            {
                // A false result from CloseProject is reported as 1004 with an empty message.
                return await Task.FromResult(ApiResponse<bool>.Error("" , 1004));
            }
            
        }
        catch (Exception ex)
        {
            return await Task.FromResult(ApiResponse<bool>.Error("关闭工程异常:" + ex.Message, 500));
        }
    }
}
