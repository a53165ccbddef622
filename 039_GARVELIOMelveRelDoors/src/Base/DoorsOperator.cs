/*
 * Drives a DOORS client from .NET by generating DXL scripts as text, writing each one to a
 * temporary file and running the client in batch mode with the stored path and credentials. The
 * captured standard output is then handed to XMLOper, which builds the returned string or bool.
 * Initial must run first, because its three fields feed every batch run, and Open refuses to work
 * until all three are non-empty. Queries print records with "--" between fields and ";" between
 * records, while updates print "true" or "false". Viewing methods instead send a script to an
 * interactive session through DoorsConnection, starting one via Open when DoorsManagement reports
 * none running, and the timestamp methods share a module copy kept in a fixed folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.Doors.Base;

namespace GARVELIO.MelveRel.Doors.Base;

/// <summary>
/// Keeps no process between calls: each query starts its own batch client and waits for it, so
/// calls run one after another and each pays the client start-up time.
/// </summary>
public class DoorsOperator : IDoorsOperator
{
    /// <summary>
    /// Path of the DOORS executable, used as the process file name for batch runs and passed on to
    /// DoorsManagement.StartDoors.
    /// </summary>
    private string _doorsPath;
    /// <summary>
    /// User name and password go to the client as the -user and -password arguments of every batch
    /// run and to StartDoors.
    /// </summary>
    private string _userName;
    private string _password;

    /// <summary>
    /// Only stores the values and always returns true; no value is checked here, so a missing one
    /// first shows up as the exception thrown by Open.
    /// </summary>
    public bool Initial(string doorsPath, string userName, string password)
    {
        _doorsPath = doorsPath;
        _userName = userName;
        _password = password;

        return true;
    }

    /// <summary>
    /// 启动DOORS
    /// </summary>
    public bool Open(string projectId, IntPtr windowHandle)
    {
        // Only Open checks initialization; the query and update methods run the batch client with
        // whatever the fields hold.
        if (!IsInitialized())
        {
            throw new Exception("未初始化.");
        }

        // The script resolves the id to an item and prints its full name only when that item is a
        // project, so any other id yields empty output. The id is escaped so that a quote or
        // backslash in it stays inside the DXL string literal, and the doubled braces become
        // single braces in the interpolated string.
        string dxlCommand = $@"
            Item i = itemFromID(""{EscapeDxlString(projectId)}"");
            if(!null(i)){{
                if(project(fullName i)){{
                    cout << fullName i;
                }}
            }}
            flush cout;";

        string tempDxlFile = CreateDxlTempFileAscii(dxlCommand);
        // The project id is resolved first in a separate batch run, because StartDoors needs the
        // project's full name rather than its id.
        string path = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, tempDxlFile);
        // Trim strips the whitespace and line breaks around the batch output, leaving the bare
        // project path; an empty result, from an unknown id or a client that failed to start, is
        // passed on unchanged.
        path = path.Trim();

        DoorsManagement.StartDoors(_doorsPath, _userName, _password, path, windowHandle);

        return true;
    }

    /// <summary>
    /// 结束DOORS进程
    /// </summary>
    public void Close()
    {
        DoorsManagement.ExitDoors();
    }

    private bool IsInitialized()
    {
        // All three values must be non-empty, so an empty password also counts as not initialized.
        return !string.IsNullOrEmpty(_doorsPath) && !string.IsNullOrEmpty(_userName) &&
               !string.IsNullOrEmpty(_password);
    }

    private static string EscapeDxlString(string value)
    {
        // Backslashes are doubled before quotes are escaped; in the other order, the backslash
        // added in front of each quote would be doubled as well. Examples: x"y becomes x\"y and
        // x\y becomes x\\y. A null value stays null, and string interpolation writes nothing for
        // it.
        return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// ChangeRightFor places this value into the script unquoted, as the access argument of set. It
    /// is therefore accepted only when it is not blank and every character is an ASCII letter,
    /// digit, underscore, pipe or space. For example, "read|write" passes, but "read);x" fails at
    /// ')'.
    /// </summary>
    private static bool IsDxlPermissionExpression(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        foreach (var c in value)
        {
            if (!char.IsAsciiLetterOrDigit(c) && c != '_' && c != '|' && c != ' ')
            {
                return false;
            }
        }

        return true;
    }

    private string CreateDxlTempFileAscii(string dxlScript)
    {
        // GetTempFileName creates an empty .tmp file and returns its name, and the script then
        // overwrites that file. Encoding.ASCII writes each non-ASCII character as '?', so only
        // plain ASCII in the inserted ids and suffixes reaches the script unchanged.
        var tempDxlFile = Path.GetTempFileName();
        File.WriteAllText(tempDxlFile, dxlScript, Encoding.ASCII);

        return tempDxlFile;
    }

    private string CreateDxlTempFileUtf8(string dxlScript)
    {
        // Builds a fresh .dxl file name in the temp folder from a new GUID, then trims the script
        // and writes it as UTF-8. Names, descriptions and texts outside ASCII are therefore
        // written as they are; the update and timestamp methods use this variant.
        string tempDxlFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".dxl");
        File.WriteAllText(tempDxlFile, dxlScript.Trim(), Encoding.UTF8);

        return tempDxlFile;
    }

    /// <summary>
    /// Runs the client once for one script and returns everything it wrote to standard output;
    /// every batch query and update goes through here. -W, -user, -password and -batch are separate
    /// ArgumentList entries, so values containing spaces need no manual quoting. A null user or
    /// password becomes an empty argument.
    /// </summary>
    private string ExecuteDxlBatchCommand(string doorsPath, string userName, string password, string dxlFilePath)
    {
        var process = new Process
        {
            StartInfo =
            {
                FileName = doorsPath,
                ArgumentList = { "-W", "-user", userName ?? string.Empty, "-password", password ?? string.Empty, "-batch", dxlFilePath },
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            }
        };

        try
        {
            // Only Win32Exception is handled below; any other exception from Start propagates to
            // the caller.
            process.Start();
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            // The client cannot be started here (missing, not executable on this system): the user
            // is told and the script gets no output.
            File.Delete(dxlFilePath);
            SysMessageBox.Show($"无法运行DOORS程序“{doorsPath}”：{ex.Message}", "提示信息");
            return string.Empty;
        }
        // The output is read to the end before waiting, so the client cannot stall on a full
        // output pipe while this thread waits for it to exit. The exit code is not examined, so a
        // failed script shows only as missing or partial output.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        
        // The temp script is removed after the run; if reading the output throws, the file stays
        // in the temp folder.
        File.Delete(dxlFilePath);
        
        return output;
    }

    private bool SendDxlCommandToRunningDoors(string dxlCommand)
    {
        // Returns DoorsConnection's result for delivering the script to the running client; unlike
        // a batch run, no output comes back.
        return DoorsConnection.SendCommand(dxlCommand);
    }

    /// <summary>
    /// 获得项目列表
    /// </summary>
    public string GetProjects()
    {
        // Each project prints as uniqueID--name followed by ';', so the text ends with a trailing
        // ';'. For example, projects A and B with ids 1 and 2 give 1--A;2--B;.
        string dxlProject = CreateDxlTempFileAscii(@"
            Project p;
            for p in database do{{
                cout << uniqueID p;
                cout << ""--"";
                cout << name p;
                cout << "";""; 
            }}
            flush cout;");
        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlProject);
        // XMLOper.CreateProjectList receives the raw ';'-separated text; when the client could not
        // start, it receives an empty string.
        return XMLOper.CreateProjectList(returnValue);
    }

    /// <summary>
    /// 获得项目
    /// </summary>
    public string GetProjectById(string projectId)
    {
        // Prints uniqueID--name only when the id resolves to an item whose full name opens as a
        // project; otherwise it prints nothing.
        string dxlProject = CreateDxlTempFileAscii($@"
            Item i = itemFromID(""{EscapeDxlString(projectId)}"");
            if(!null(i)){{
                Project p = project(fullName i);
                if(!null(p)){{
                    cout << uniqueID p;
                    cout << ""--"";
                    cout << name p;
                }}
            }}
            flush cout;");

        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlProject);
        return XMLOper.CreateProject(returnValue);
    }

    /// <summary>
    /// 获得文档信息
    /// </summary>
    public string GetModuleById(string moduleId)
    {
        // The record is id--name--type--version, then six property fields each written between
        // dashes, then the last baseline. When getProperties fails, the fixed run of 13 dashes
        // after the single '-' gives 14 dashes, the same as six empty fields (1 + 2×5 + 3), so the
        // field positions stay the same. The history loop overwrites sBaseline for every session,
        // so only the last session's baseline is printed.
        string dxlModule = CreateDxlTempFileAscii($@"
            Item i = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(i)){{
                if(module(fullName i)){{
                    Module m = read(fullName i, false);
                    cout << uniqueID m;
                    cout << ""--"";
                    cout << name m;
                    cout << ""--"";
                    cout << type m;
                    cout << ""--"";
                    cout << version m;
                    cout << ""-"";
                    ModuleProperties mp;
                    string err1 = getProperties(moduleVersion(m), mp);
                    if (null err1){{
                        cout << ""-"" mp.""Created By"" ""-"";
                        cout << ""-"" mp.""Created On"" ""-"";
                        cout << ""-"" mp.""Description"" ""-"";
                        cout << ""-"" mp.""Last Modified By"" ""-"";
                        cout << ""-"" mp.""Last Modified On"" ""-"";
                        cout << ""-"" mp.""Prefix"" ""--"";
                    }}
                    else{{
                        cout << ""-------------"";
                    }}
                    HistorySession hs;
                    string sBaseline;
                    for hs in m do{{
                        sBaseline = baseline(hs);
                    }}
                    if(!null(sBaseline)) cout << sBaseline;
                    close(m);
                }}
            }}
            flush cout;");

        // XMLOper.CreateModule gets the single record, or empty text when the id is not a module.
        // The module was opened read-only without display and closed inside the script.
        string result = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlModule);
        return XMLOper.CreateModule(result);
    }

    /// <summary>
    /// 获得项目下的文档信息列表
    /// </summary>
    public string GetModulesInProject(string projectId)
    {
        // Repeats the single-module record from GetModuleById for every module met while iterating
        // the project, ending each with ';'. Folders and other non-module items are skipped. The
        // id is resolved twice, once for the null check and once for the loop.
        string dxlModules = CreateDxlTempFileAscii($@"
            if(!null(itemFromID(""{EscapeDxlString(projectId)}""))){{
                Item i;
                for i in project(fullName itemFromID(""{EscapeDxlString(projectId)}"")) do {{
                    if(module(fullName i)){{
                        Module m = read(fullName i, false);
                        cout << uniqueID m;
                        cout << ""--"";
                        cout << name m;
                        cout << ""--"";
                        cout << type m;
                        cout << ""--"";
                        cout << version m;
                        cout << ""-"";
                        ModuleProperties mp;
                        string err1 = getProperties(moduleVersion(m), mp);
                        if (null err1){{
                            cout << ""-"" mp.""Created By"" ""-"";
                            cout << ""-"" mp.""Created On"" ""-"";
                            cout << ""-"" mp.""Description"" ""-"";
                            cout << ""-"" mp.""Last Modified By"" ""-"";
                            cout << ""-"" mp.""Last Modified On"" ""-"";
                            cout << ""-"" mp.""Prefix"" ""--"";
                        }}
                        else{{
                            cout << ""-------------"";
                        }}
                        HistorySession hs;
                        string sBaseline;
                        for hs in m do{{
                            sBaseline = baseline(hs);
                        }}
                        if(!null(sBaseline)) cout << sBaseline;
                        cout << "";""; 
                        close(m);
                    }}
                }}
            }}
            flush cout;");
        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlModules);
        return XMLOper.CreateModuleList(returnValue);
    }

    /// <summary>
    /// 获得项目下的文档和目录列表
    /// </summary>
    public string GetItemsInProject(string projectId)
    {
        // Lists every item of the project, modules and folders alike, as
        // uniqueID--name--type--fullName followed by ';'. The type field tells the kinds apart,
        // while all records keep one shape.
        string dxlItems = CreateDxlTempFileAscii($@"
            if(!null(itemFromID(""{EscapeDxlString(projectId)}""))){{
                Item i;
                for i in project(fullName itemFromID(""{EscapeDxlString(projectId)}"")) do {{
                    cout <<  uniqueID i;
                    cout <<  ""--"";
                    cout <<  name i;
                    cout <<  ""--"";
                    cout <<  type i;
                    cout <<  ""--"";
                    cout <<  fullName i;
                    cout <<  "";""; 
                }}
            }}
            flush cout;");
        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlItems);
        return XMLOper.CreateItemList(returnValue);
    }

    /// <summary>
    /// 获得文档下的对象列表
    /// </summary>
    public string GetObjectsInModule(string moduleId)
    {
        // Walks the module's objects in display order and prints
        // identifier--level--number--heading--text; for each one. The '-' after the heading and
        // the '-' before the text join into the same "--" separator. The module is read-only and
        // not displayed.
        string dxlObjects = CreateDxlTempFileAscii($@"
            Item it = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(it)){{
                Module m = read(fullName it, false);
                if(!null(m)){{
                    Object o;
                    for o in m do{{
                        cout << identifier(o) ""--"" level(o) ""--"" number(o);
                        cout << ""--"" o.""Object Heading"" ""-"";
                        cout << ""-"" o.""Object Text"" "";""; 
                    }}
                }}
                close(m);
            }}
            flush cout;");
        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlObjects);
        return XMLOper.CreateObjectList(returnValue);
    }

    /// <summary>
    /// 获得文档下的基线列表
    /// </summary>
    public string GetBaselinesInModule(string moduleId)
    {
        // Each baseline prints as major--minor--suffix--user--date--annotation followed by ';',
        // using the same dash-pairing scheme as the object records.
        string dxlObjects = CreateDxlTempFileAscii($@"
            Item it = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(it)){{
                Module m = read(fullName it, false);
                if(!null(m)){{
                    Baseline b;
                    for b in m do{{
                        cout << major(b) ""--"" minor(b) ""--"" suffix(b);
                        cout << ""--"" user(b) ""--"" dateOf(b) ""-"";
                        cout << ""-"" annotation(b) "";""; 
                    }}
                }}
                close(m);
            }}
            flush cout;");
        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlObjects);
        return XMLOper.CreateBaselineList(returnValue);
    }

    /// <summary>
    /// 获得对象
    /// </summary>
    public string GetObjectById(int objectId, string moduleId)
    {
        // objectId is inserted as a bare number, and object() uses it to pick the object by
        // absolute number. The single record ends with a newline instead of ';'.
        string dxlObject = CreateDxlTempFileAscii($@"
            Item it = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(it)){{
                Module m = read(fullName it, false);
                if(!null(m)){{
                    Object o = object({objectId}, m);
                    cout << identifier(o) ""--"" level(o) ""--"" number(o);
                    cout << ""--"" o.""Object Heading"" ""-"";
                    cout << ""-"" o.""Object Text"" ""\n"";
                }}
                close(m);
            }}
            flush cout;");
        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlObject);
        return XMLOper.CreateObject(returnValue);
    }

    /// <summary>
    /// 获得基线下的对象列表
    /// </summary>
    public string GetObjectsInBaseline(int major, int minor, string suffix, string moduleId)
    {
        // Builds the baseline from major, minor and the escaped suffix, confirms it with
        // baselineExists against the module and loads it without display. The loaded copy is
        // closed before the module it came from. Records have the same layout as those of
        // GetObjectsInModule, so XMLOper.CreateObjectList parses both.
        string dxlObjects = CreateDxlTempFileAscii($@"
            Baseline b = baseline({major}, {minor}, ""{EscapeDxlString(suffix)}"");
            Item it = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(b) && !null(it)){{
                if(module(fullName it)){{
                    Module m = read(fullName it, false);
                    if(baselineExists(m, b)){{
                        Object o;
                        Module mm = load(m, b, false);
                        for o in mm do{{
                            cout << identifier(o) ""--"" level(o) ""--"" number(o);
                            cout << ""--"" o.""Object Heading"" ""-"";
                            cout << ""-"" o.""Object Text"" "";""; 
                        }}
                        close(mm);
                    }}
                    close(m);
                }}
            }}
            flush cout;");
        string returnValue = ExecuteDxlBatchCommand(_doorsPath, _userName, _password, dxlObjects);
        return XMLOper.CreateObjectList(returnValue);
    }

    /// <summary>
    /// 打开对象
    /// </summary>
    public bool SelectObject(int objectId, string moduleId)
    {
        // These scripts go to the interactive session rather than to a batch run, so Open is
        // called with an empty project id and no window handle when no session is running.
        if (!DoorsManagement.IsRunning())
        {
            Open("", IntPtr.Zero);
        }

        // If the module is already open, the object is looked up in the open module. Otherwise the
        // module is opened for editing with display and its explorer pane hidden. gotoObject runs
        // only when the object exists.
        string dxlScript = $@"
            Item it = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(it)){{
                if(open(module(fullName it))){{
                    Object o = object({objectId}, module(it));
                    if(!null(o)) gotoObject({objectId}, module(it));
                }}
                else{{
                    Module m = edit(fullName it, true);
                    hideExplorer(m);
                    if(!null(m)){{
                        Object o = object({objectId}, m);
                        if(!null(o)) gotoObject({objectId}, m);
                    }}
                }}
            }}";

        // The result reports whether the script was delivered, not whether the object was found,
        // since the script prints nothing.
        if (SendDxlCommandToRunningDoors(dxlScript))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 打开文档
    /// </summary>
    public bool OpenModule(string moduleId)
    {
        if (!DoorsManagement.IsRunning())
        {
            Open("", IntPtr.Zero);
        }

        // Opens the module for editing with display and hides its explorer pane; ids that are not
        // modules do nothing.
        string dxlScript = $@"
            Item it = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(it)){{
                if(module(fullName it)){{
                    Module m = edit(fullName it, true);
                    hideExplorer(m);
                }}
            }}";

        if (SendDxlCommandToRunningDoors(dxlScript))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 打开基线
    /// </summary>
    public bool OpenBaseline(int major, int minor, string suffix, string moduleId)
    {
        if (!DoorsManagement.IsRunning())
        {
            Open("", IntPtr.Zero);
        }

        // Here the baseline is loaded with display on, so it appears in the session. The module
        // read without display is used only for the existence check and is closed afterwards.
        string dxlScript = $@"
            Baseline b = baseline({major}, {minor}, ""{EscapeDxlString(suffix)}"");
            Item it = itemFromID(""{EscapeDxlString(moduleId)}"");
            if(!null(b) && !null(it)){{
                Module m = read(fullName it, false);
                if(!null(m)){{
                    if(baselineExists(m, b)){{
                        Module mm = load(b, true);
                        hideExplorer(mm);
                    }}
                }}
                close(m);
            }}";

        if (SendDxlCommandToRunningDoors(dxlScript))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs three batch scripts in order but returns only the first one's parsed result. The first
    /// dumps the module history, the second stores a copy of the module, and the third gives all
    /// users read access. The stored copy is what RollBackModuleTimeStampInfoByModJsonValue later
    /// puts back.
    /// </summary>
    public string GetModuleTimeStampInfoByModId(string strModId)
    {
        // The output starts with one line giving ModID and ModFullName, then one block per history
        // entry. Each block has a $Start line with author, date and type, a line chosen by type
        // (typeName, attrName or absNo), and for modifyObject also $ValueAttrName, $OldValue(...)
        // and $NewValue(...) lines. Each block closes with $End. ParseTimeStapModuleResult turns
        // this text into the returned JSON.
        var outJson = XMLOper.ParseTimeStapModuleResult(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,
            CreateDxlTempFileUtf8($@"
            string modID=""{EscapeDxlString(strModId)}"";
            Item it = itemFromID(modID);
            if(!null(it)){{
                Module m = read(fullName it,false);
                if(!null(m)){{
                    cout << ""ModID:"" uniqueID(m) "" -- "" ""ModFullName:"" fullName m ""\n"";
                    History h;
                    for h in m do{{
                        HistoryType ht = h.type;
                        cout << ""$Start -- "" h.author "" -- "" h.date "" -- "" ht  ""\n"";
                        if (ht == createType || ht == modifyType || ht == deleteType){{
                            cout << ""typeName:"" h.typeName ""\n"";
                        }}
                        else if (ht == createAttr || ht == modifyAttr || ht == deleteAttr){{
                            cout << ""attrName:"" h.attrName ""\n"";
                        }}
                        else if (ht == createObject || ht == clipCopyObject || ht == modifyObject){{
                            cout << ""absNo:"" h.absNo ""\n"";
                            if (ht==modifyObject){{
                                string oldV = h.oldValue;
                                string newV = h.newValue;
                                cout <<  ""$ValueAttrName:""  h.attrName ""\n"";
                                cout <<  ""$OldValue("" oldV "")\n"";
                                cout <<  ""$NewValue("" newV "")\n"";
                            }}
                        }}
                        else if( ht == deleteObject){{
                            cout << ""absNo:"" h.absNo ""\n"";
                        }}
                        cout << ""$End\n"";
                    }}
                    close(m);
                }}
            }}
            flush cout;")));
        
        // Copies the module under a fixed temporary name, opens the copy relative to the module's
        // parent project and moves it into a fixed top-level folder. Any item already there with
        // the module's name is deleted and purged, and the copy is then renamed to that name with
        // the original description. As a result, each call replaces the previous copy for that
        // module name.
        ExecuteDxlBatchCommand(_doorsPath, _userName, _password,
            CreateDxlTempFileUtf8($@"
            string modID=""{EscapeDxlString(strModId)}"";
            string newName = ""cykkk"";
            Item it = itemFromID (modID);
            if(!null(it)){{
                string oldName= name (it);
                ModName_ mnFrom = module(fullName it);
                if(!null(mnFrom)){{
                    string Description = description(mnFrom);
                    copy(mnFrom, newName, Description);
                    current = getParentProject(it);
                    Module mm = edit (newName);
                    if(!null(mm)){{
                        print fullName mm;
                        ModName_ mnTo = module(fullName mm);
                        close (mm);
                        Folder f = folder(""/Sysware"");
                        current = f;
                        move(mnTo, f);
                        string strNewName = ""/Sysware/"" oldName;
                        Item itm = item (strNewName);
                        if(!null(itm)){{
                            delete (itm);
                            purge (itm);
                        }}
                        ModName_ modN = module(""/Sysware/"" newName);
                        rename(modN, oldName, Description);
                    }}
                }}
            }}"));

        // Gives every user in userList read access to the module; this is the same script that
        // SetModuleReadOnlyForAllUsers runs.
        ExecuteDxlBatchCommand(_doorsPath, _userName, _password, CreateDxlTempFileUtf8($@"
            string modID=""{EscapeDxlString(strModId)}"";
            Item it = itemFromID (modID);
            if(!null(it)){{
                Module m = edit(fullName it);
                if(!null(m)){{
                    User user;
                    for user in userList do{{
                        string uName=user.name;
                        set(m,read,uName);
                    }}
                    close(m);
                }}
            }}"));
        
        return outJson;
    }

    /// <summary>
    /// Opens the module for editing and sets read access for each user name in userList. Nothing is
    /// printed and nothing is returned, so a failing set goes unreported.
    /// </summary>
    public void SetModuleReadOnlyForAllUsers(string strModId)
    {
        ExecuteDxlBatchCommand(_doorsPath, _userName, _password, CreateDxlTempFileUtf8($@"
            string modID=""{EscapeDxlString(strModId)}"";
            Item it = itemFromID (modID);
            if(!null(it)){{
                Module m = edit(fullName it);
                if(!null(m)){{
                    User user;
                    for user in userList do{{
                        string uName=user.name;
                        set(m,read,uName);
                    }}
                    close(m);
                }}
            }}"));
    }

    public bool ChangeWriteRightFor(string doorsUserName, string strModId)
    {
        // strRet starts as "true" and becomes "false" only when set returns an error message, so
        // an id that resolves to nothing also prints "true". ParseSetModuleWrite turns the printed
        // word into the bool.
        var outJson = XMLOper.ParseSetModuleWrite(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,
            CreateDxlTempFileUtf8($@"
            string modID=""{EscapeDxlString(strModId)}"";
            string uName=""{EscapeDxlString(doorsUserName)}"";
            Item it = itemFromID (modID);
            string strRet = ""true"";
            if(!null(it)){{
                Module m = edit(fullName it);
                if(!null(m)){{
                    string err = set(m,write,uName);
                    if(!null(err)){{
                        strRet =""false"";
                    }}
                    close(m);
                }}
            }}
            cout << strRet;
            flush cout;")));
        return outJson;
    }
    
    public string GetComparativeTimeStampInfosByModJsonValue(string strModJsonValue)
    {
        if (!string.IsNullOrEmpty(strModJsonValue))
        {
            // The input is "moduleId$json". After trimming and splitting on '$' it must give
            // exactly two parts, otherwise an empty string is returned. For example, "abc$[1,2]"
            // gives the id "abc" and the JSON "[1,2]", while JSON containing a '$' gives more
            // parts and is rejected.
            var lstModJsonValue = strModJsonValue.Trim().Split('$');
            if (lstModJsonValue.Length == 2)
            {
                var strModId = lstModJsonValue[0].Trim();
                var strModJson = lstModJsonValue[1].Trim();
                // Runs the same history dump as GetModuleTimeStampInfoByModId, without the copy
                // and permission steps. The fresh dump and the JSON passed in both go to the
                // two-argument ParseTimeStapModuleResult.
                var mainJson = ExecuteDxlBatchCommand(_doorsPath, _userName, _password,
                    CreateDxlTempFileUtf8($@"
            string modID=""{EscapeDxlString(strModId)}"";
            Item it = itemFromID(modID);
            if(!null(it)){{
                Module m = read(fullName it,false);
                if(!null(m)){{
                    cout << ""ModID:"" uniqueID(m) "" -- "" ""ModFullName:"" fullName m ""\n"";
                    History h;
                    for h in m do{{
                        HistoryType ht = h.type;
                        cout << ""$Start -- "" h.author "" -- "" h.date "" -- "" ht  ""\n"";
                        if (ht == createType || ht == modifyType || ht == deleteType){{
                            cout << ""typeName:"" h.typeName ""\n"";
                        }}
                        else if (ht == createAttr || ht == modifyAttr || ht == deleteAttr){{
                            cout << ""attrName:"" h.attrName ""\n"";
                        }}
                        else if (ht == createObject || ht == clipCopyObject || ht == modifyObject){{
                            cout << ""absNo:"" h.absNo ""\n"";
                            if (ht==modifyObject){{
                                string oldV = h.oldValue;
                                string newV = h.newValue;
                                cout <<  ""$ValueAttrName:""  h.attrName ""\n"";
                                cout <<  ""$OldValue("" oldV "")\n"";
                                cout <<  ""$NewValue("" newV "")\n"";
                            }}
                        }}
                        else if( ht == deleteObject){{
                            cout << ""absNo:"" h.absNo ""\n"";
                        }}
                        cout << ""$End\n"";
                    }}
                    close(m);
                }}
            }}
            flush cout;"));
                return XMLOper.ParseTimeStapModuleResult(strModJson, mainJson);
            }
        }
        return string.Empty;
    }

    public bool RollBackModuleTimeStampInfoByModJsonValue(string strModJsonValue)
    {
        if (!string.IsNullOrEmpty(strModJsonValue))
        {
            // Uses the same two-part "moduleId$json" rule as
            // GetComparativeTimeStampInfosByModJsonValue; any other shape returns false without
            // running the client.
            var lstModJsonValue = strModJsonValue.Trim().Split('$');
            if (lstModJsonValue.Length == 2)
            {
                var strModId = lstModJsonValue[0].Trim();
                var strModJson = lstModJsonValue[1].Trim();
                // Looks up the stored copy in the fixed folder by the module's current name. If
                // the module has a parent folder, the module is deleted and purged and the copy is
                // moved into that folder. Otherwise the project is converted to a folder for the
                // move and then converted back. "true" is printed only after a move.
                var mainJson = ExecuteDxlBatchCommand(_doorsPath, _userName, _password,
                    CreateDxlTempFileUtf8($@"
            string modID =""{EscapeDxlString(strModId)}"";
            Item it = itemFromID (modID);
            string retStr=""false"";
            if(!null(it)){{
                string oldFullName = fullName (it);
                string oldName = name (it);
                ModName_ mnFrom = module(""/Sysware/"" oldName);
                if(!null(mnFrom)){{
                    Folder f = getParentFolder (it);
                    if(!null(f)){{
                        delete (it);
                        purge (it);
                        current = f;
                        move(mnFrom, f);
                        retStr=""true"";
                    }}
                    else{{
                        Project p = getParentProject(it);
                        if(!null(it)){{
                            Folder f;
                            string err = convertProjectToFolder(p, f);
                            if(null(err)){{
                                delete (it);
                                purge (it);
                                current = f;
                                move(mnFrom, f);
                                convertFolderToProject(f, p);
                                retStr=""true"";
                            }}
                        }}
                    }}
                }}
            }}
            cout << retStr;
            flush cout;"));
                // RollBackTimeStampModule combines the JSON passed in with the printed word to
                // give the result.
                return XMLOper.RollBackTimeStampModule(strModJson,mainJson);
            }
        }
        return false;
    }

    public bool ChangeRightFor(string doorsUserName, string strVisitValue, string strModId)
    {
        // The access value is checked first because it becomes DXL code rather than a string
        // literal in set(m, ..., uName); a rejected value returns false without starting the
        // client.
        if (!IsDxlPermissionExpression(strVisitValue))
        {
            return false;
        }

        // Follows the same true-unless-set-fails rule as ChangeWriteRightFor, with the printed
        // word parsed by ParseSetModuleRight.
        var outJson = XMLOper.ParseSetModuleRight(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,
            CreateDxlTempFileUtf8($@"
            string modID=""{EscapeDxlString(strModId)}"";
            string uName=""{EscapeDxlString(doorsUserName)}"";
            Item it = itemFromID (modID);
            string strRet = ""true"";
            if(!null(it)){{
                Module m = edit(fullName it);
                if(!null(m)){{
                    string err = set(m,{strVisitValue},uName);
                    if(!null(err)){{
                        strRet =""false"";
                    }}
                    close(m);
                }}
            }}
            cout << strRet;
            flush cout;")));
        return outJson;
    }

    public bool CreateModuleAndImportRtf(string doorsProId, string rtfPath, string modName, string modDescription,
        string modDirName)
    {
        // Makes the project current, then creates the folder projectFullName/modDirName when no
        // item has that name, or enters it when one does. Any item named modName in the current
        // folder is deleted and purged before a new module is created. The module is saved only
        // when importRTF returns 0, which is also the only path that sets "true".
        var strCommand =
            $@"
            string modName = ""{EscapeDxlString(modName)}"";
            string modDescription = ""{EscapeDxlString(modDescription)}"";
            string strRtfPath = ""{EscapeDxlString(rtfPath)}"";
            string modDirName = ""{EscapeDxlString(modDirName)}"";
            string proID = ""{EscapeDxlString(doorsProId)}"";
            Item it = itemFromID(proID);
            string strOut=""false"";
            if(!null(it)){{
                Project p = project(fullName it);
                current = p;
                string folderName = fullName(it) ""/"" modDirName;
                Item itm = item (folderName);
                if(null(itm)){{
                    Folder f = create(folderName,folderName);
                    if(!null(f)){{
                        current = f;
                    }}
                }}
                else{{
                    Folder f = folder(itm);
                    if(!null(f)){{
                        current = f;
                    }}
                }}
                Item itmod = item (modName);
                if(!null(itmod)){{
                    delete (itmod);
                    purge (itmod);
                }}
                Module mod = create(modName,modDescription,"""",1);
                edit(modName);
                if(importRTF(strRtfPath,mod,false,false)==0){{
                    save(mod);
                    strOut = ""true"";
                }}
                close(mod);
            }}
            print strOut;
            cout << strOut;
            flush cout;";
        // Tab characters are removed from the whole script, including any inside the inserted
        // values, before it is trimmed and written as UTF-8.
        return XMLOper.ParseCreateModuleResult(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,CreateDxlTempFileUtf8(strCommand.Trim().Replace("\t",""))));
    }

    public bool ExistsModule(string doorsProId, string modDirName, string modName)
    {
        // Builds projectFullName/modDirName/modName and prints "true" only when a module exists at
        // that path; an unknown project id also gives "false".
        var strCommand =
            $@"
            string proID = ""{EscapeDxlString(doorsProId)}"";
            string strDirPath = ""{EscapeDxlString(modDirName)}"";
            string modName = ""{EscapeDxlString(modName)}"";
            string retStr = ""false"";
            Item it = itemFromID (proID);
            if(!null(it)){{
                string modFullName = fullName (it) ""/"" strDirPath ""/"" modName;
                if(exists module modFullName){{
                    retStr = ""true"";
                }}
            }}
            cout << retStr;
            flush cout;";
        return XMLOper.ParseOperationModule(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,CreateDxlTempFileUtf8(strCommand)));
    }

    public bool DeleteModule(string doorsProId, string modDirName, string modName)
    {
        // retStr starts as "true", so a missing project or module also reports success; "false"
        // comes only when canDelete refuses. Purge follows delete, so the item is removed for good
        // rather than left soft-deleted.
        var strCommand =
            $@"
            string proID = ""{EscapeDxlString(doorsProId)}"";
            string strDirPath = ""{EscapeDxlString(modDirName)}"";
            string modName = ""{EscapeDxlString(modName)}"";
            string retStr = ""true"";
            Item it = itemFromID (proID);
            if(!null(it)){{
                string modFullName = fullName (it) ""/"" strDirPath ""/"" modName;
                if(exists module modFullName){{
                    Item i = item (modFullName);
                    if(!null(i)){{
                        bool flag = canDelete (i);
                        if(flag){{
                            delete (i);
                            purge (i);
                            retStr = ""true"";
                        }}
                        else{{
                            retStr = ""false"";
                        }}
                    }}
                }}
            }}
            cout << retStr;
            flush cout;";
        return XMLOper.ParseOperationModule(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,CreateDxlTempFileUtf8(strCommand)));
    }

    public string CreateModule(string doorsProId, string modDirName, string modName, string modDescription)
    {
        // Returns the raw printed unique ID with no XMLOper parsing. If a module already exists at
        // projectFullName/modDirName/modName, its id is returned. Otherwise the folder is looked
        // up relative to the project and created if missing, and the new module's id is returned.
        // Empty text means the project id did not resolve or the module was not created.
        var strCommand =
            $@"
            string proID = ""{EscapeDxlString(doorsProId)}"";
            string strDirPath = ""{EscapeDxlString(modDirName)}"";
            string modName = ""{EscapeDxlString(modName)}"";
            string modDescription = ""{EscapeDxlString(modDescription)}"";
            Item it = itemFromID (proID);
            if(!null(it)){{
                string modFullName = fullName (it) ""/"" strDirPath ""/"" modName;
                if(exists module modFullName){{
                    Item i = item (modFullName);
                    if (!null(i)){{
                        cout << uniqueID (i);
                    }}
                }}
                else{{
                    current = project (fullName (it));
                    Folder f = folder (strDirPath);
                    if(null(f)){{
                        f = create (strDirPath, strDirPath);
                    }}
                    current = f;
                    Module m = create (modName, modDescription, """", 1);
                    if(!null(m)){{
                        cout << uniqueID (m);
                        close (m);
                    }}
                }}
            }}
            flush cout;";
        return ExecuteDxlBatchCommand(_doorsPath, _userName, _password,CreateDxlTempFileUtf8(strCommand));
    }

    public string GetModuleId(string doorsProId, string modDirName, string modName)
    {
        // Does the same path lookup as CreateModule without the creation branch, and returns empty
        // text when no module is there.
        var strCommand =
            $@"
            string proID = ""{EscapeDxlString(doorsProId)}"";
            string strDirPath = ""{EscapeDxlString(modDirName)}"";
            string modName = ""{EscapeDxlString(modName)}"";
            Item it = itemFromID (proID);
            if(!null(it)){{
                string modFullName = fullName (it) ""/"" strDirPath ""/"" modName;
                if(exists module modFullName){{
                    Item i = item (modFullName);
                    if (!null(i)){{
                        cout << uniqueID (i);
                    }}
                }}
            }}
            flush cout;";
        return ExecuteDxlBatchCommand(_doorsPath, _userName, _password,CreateDxlTempFileUtf8(strCommand));
    }

    public bool EmptyModule(string doorsProId, string modDirName, string modName)
    {
        // Soft-deletes every object in the module and then saves it; the module itself remains.
        // canDelete on the open module decides whether anything changes, and, as in DeleteModule,
        // a missing module still reports "true".
        var strCommand =
            $@"
            string proID = ""{EscapeDxlString(doorsProId)}"";
            string strDirPath = ""{EscapeDxlString(modDirName)}"";
            string modName = ""{EscapeDxlString(modName)}"";
            string retStr = ""true"";
            Item it = itemFromID (proID);
            if(!null(it)){{
                string modFullName = fullName (it) ""/"" strDirPath ""/"" modName;
                if(exists module modFullName){{
                    Module m = edit (modFullName, false);
                    if(!null(m)){{
                        bool flag = canDelete (m);
                        if(flag){{
                            Object o;
                            for o in m do {{
                                softDelete (o);
                            }}
                            save (m);
                            retStr = ""true"";
                        }}
                        else{{
                            retStr = ""false"";
                        }}
                        close (m);
                    }}
                }}
            }}
            cout << retStr;
            flush cout;";
        return XMLOper.ParseOperationModule(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,CreateDxlTempFileUtf8(strCommand)));
    }

    /// <summary>
    /// Appends a new object after the last object in the module. Index 1 of arry holds, for each
    /// level from 0 to 10, the absolute number of the last object seen at that level; it is used to find
    /// where a shallower object goes.
    /// </summary>
    public bool AppendObject(string modId, int level, string strHeading, string strShorText, string strContext)
    {
        // Row 0 of arry keeps each level's last object number, and after the loop o holds the
        // module's last object. At the last object's level, the new object becomes a sibling after
        // it, and one level deeper, its first child. A shallower level is placed after the object
        // recorded for that level, if its stored number is positive. Two or more levels deeper
        // creates nothing, so "false" is printed.
        var strCommand =
            $@"
                string modID = ""{EscapeDxlString(modId)}"";
                int modLevel = {level};
                string objHeading = ""{EscapeDxlString(strHeading)}"";
                string objShortText = ""{EscapeDxlString(strShorText)}"";
                string objText = ""{EscapeDxlString(strContext)}"";
                string retStr = ""false"";
                Item it = itemFromID (modID);
                if(!null(it)){{
                    Module m = edit(fullName it, false);
                    if(!null(m)){{
                        Array arry = create (2, 11);
                        int x, y;
                        for x in 0:1 do{{
                            for y in 0:10 do{{
                                put(arry, """", x, y);
                            }}
                        }}

                        Object o = null;
                        for o in all m do {{
                            int oLevel = level(o);
                            string oNum = number(o);
                            int oAbsNo = o.""Absolute Number"";
                            string oId = oAbsNo """";
                            put(arry, oNum, 0, oLevel);
                            put(arry, oId, 1, oLevel);
                        }}

                        Object newObj = null;
                        if(!null(o)){{
                            int oldLevel = level(o);
                            if (oldLevel == modLevel) {{
                                newObj = create(o);
                            }}
                            if(oldLevel + 1 == modLevel){{
                                newObj = create(below o);
                            }}
                            if(oldLevel > modLevel){{
                                string sid = (string get(arry, 1, modLevel));
                                int id = intOf(sid);
                                if(id > 0){{
                                    o = object(id);
                                    newObj = create(after object(id));
                                }}
                                else {{
                                    newObj = null;
                                }}
                            }}
                        }}
                        else {{
                            if(modLevel <= 1){{
                                newObj = create(m);
                            }}
                        }}

                        if(!null(newObj)){{
                            newObj.""Object Heading"" = objHeading;
                            newObj.""Object Short Text"" = objShortText;
                            newObj.""Object Text"" = objText;
                            save(m);
                            retStr = ""true"";
                        }}
                        close(m);
                    }}
                }}
                cout << retStr;
                flush cout;";
        // Example: objects at levels 1, 2 and 3 with absolute numbers 4, 5 and 6, and a request
        // for level 1. The last object is at level 3 and row 1, column 1 holds "4", so the object
        // is created after object 4. An empty module accepts only levels 0 and 1.
        // ParseOperationModule turns the printed word into the bool.
        return XMLOper.ParseOperationModule(ExecuteDxlBatchCommand(_doorsPath, _userName, _password,CreateDxlTempFileUtf8(strCommand)));
    }
}
