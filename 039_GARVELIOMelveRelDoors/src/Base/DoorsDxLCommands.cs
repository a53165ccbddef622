/*
 * Holds DXL script templates that read or change a requirements database. They list projects,
 * items, modules, objects and baselines, open and select views, and create, empty, delete, back up
 * and restore modules. Others set access rights and append objects. Every template uses
 * composite-format syntax: numbered placeholders stand for ids, names and numbers, and doubled
 * braces stand for literal DXL braces. So each one must pass through string.Format before it is
 * valid DXL, even when it has no placeholders. Query scripts write their answer to cout and flush
 * it, mostly as records ended by ";" with fields split by "--". They write nothing when a lookup
 * fails.
 */
namespace GARVELIO.MelveRel.Doors.Base
{
    /// <summary>
    /// Every member is a const string, so its value is compiled into each caller that references
    /// it.
    /// </summary>
    public static class DoorsDxLCommands
    {
        /// <summary>
        /// Walks every project in the database and writes one "uniqueID--name;" record per project,
        /// so two projects give "id1--A;id2--B;". It has no placeholders, but it still needs
        /// formatting to turn its doubled braces into single ones.
        /// </summary>
        public const string GetProjects =
                        @"
            Project p;
            for p in database do{{
                cout << uniqueID p;
                cout << ""--"";
                cout << name p;
                cout << "";""; 
            }}
            flush cout;";

        /// <summary>
        /// {0} is an item unique id, and the item's full name is opened as a project. The script
        /// writes "uniqueID--name" with no trailing ";". An id that resolves to nothing, or to an
        /// item that is not a project, leaves the output empty.
        /// </summary>
        public const string GetProjectById =
            @"
            Item i = itemFromID(""{0}"");
            if(!null(i)){{
                Project p = project(fullName i);
                if(!null(p)){{
                    cout << uniqueID p;
                    cout << ""--"";
                    cout << name p;
                }}
            }}
            flush cout;";

        /// <summary>
        /// Writes the full path of the item with id {0} only when that path names a project;
        /// otherwise the output is empty.
        /// </summary>
        public const string GetProjectNameFormId =
            @"
            Item i = itemFromID(""{0}"");
            if(!null(i)){{
                if(project(fullName i)){{
                    cout << fullName i;
                }}
            }}
            flush cout;";

        /// <summary>
        /// {0} is a project item id, used twice. Each module in the project is read hidden and
        /// closed again, giving one record per module:
        /// "uniqueID--name--type--version--createdBy--createdOn--description--lastModifiedBy--lastModifiedOn--prefix--baseline;".
        /// When getProperties fails, thirteen dashes follow version's single dash, which keeps the
        /// same seven "--" separators with six empty fields. The record therefore still has eleven
        /// fields. The baseline field comes from the last history session the loop visits, because
        /// each pass overwrites sBaseline.
        /// </summary>
        public const string GetModulesInProject =
            @"
            if(!null(itemFromID(""{0}""))){{
                Item i;
                for i in project(fullName itemFromID(""{0}"")) do {{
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
            flush cout;";

        /// <summary>
        /// Lists the project {0} as "uniqueID--name--type--fullName;" records, one for every item
        /// the loop yields, not only modules. Nothing is opened, so the type field tells the caller
        /// what each item is.
        /// </summary>
        public const string GetItemsInProject =
            @"
            if(!null(itemFromID(""{0}""))){{
                Item i;
                for i in project(fullName itemFromID(""{0}"")) do {{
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
            flush cout;";

        /// <summary>
        /// Writes the same fields as one GetModulesInProject record for the module with item id
        /// {0}, but with no closing ";". The module is read hidden and closed before the script
        /// ends, and an id that is not a module gives empty output.
        /// </summary>
        public const string GetModuleById =
            @"
            Item i = itemFromID(""{0}"");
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
            flush cout;";

        /// <summary>
        /// Opens the module with item id {0} for editing in a visible window, then hides that
        /// window's explorer pane. Nothing is written to cout, so the output gives the caller no
        /// confirmation.
        /// </summary>
        public const string OpenModule =
            @"
            Item it = itemFromID(""{0}"");
            if(!null(it)){{
                if(module(fullName it)){{
                    Module m = edit(fullName it, true);
                    hideExplorer(m);
                }}
            }}";

        /// <summary>
        /// {0} and {1} are the baseline's major and minor numbers, inserted bare as DXL integers.
        /// {2} is its quoted suffix and {3} the module item id. The module is first read hidden
        /// only to check that the baseline exists. The baseline itself is then loaded visibly with
        /// its explorer hidden, and the hidden copy is closed while the baseline window stays open.
        /// </summary>
        public const string OpenBaseline =
            @"
            Baseline b = baseline({0}, {1}, ""{2}"");
            Item it = itemFromID(""{3}"");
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

        /// <summary>
        /// Placeholders run object first: {0} is the object's absolute number, inserted bare, and
        /// {1} is the module item id. If the module is already open, the script jumps to the object
        /// in that window. Otherwise it opens the module for editing, hides its explorer and then
        /// jumps.
        /// </summary>
        public const string SelectObject =
            @"
            Item it = itemFromID(""{1}"");
            if(!null(it)){{
                if(open(module(fullName it))){{
                    Object o = object({0}, module(it));
                    if(!null(o)) gotoObject({0}, module(it));
                }}
                else{{
                    Module m = edit(fullName it, true);
                    hideExplorer(m);
                    if(!null(m)){{
                        Object o = object({0}, m);
                        if(!null(o)) gotoObject({0}, m);
                    }}
                }}
            }}";

        /// <summary>
        /// Reads module {0} hidden and writes one "identifier--level--number--heading--text;"
        /// record per object the loop visits. For example, an object at level 2 numbered 1.3 gives
        /// "…--2--1.3--heading--text;".
        /// </summary>
        public const string GetObjectsInModule =
            @"
            Item it = itemFromID(""{0}"");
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
            flush cout;";

        /// <summary>
        /// Writes one object in the GetObjectsInModule layout, with {0} the absolute number and {1}
        /// the module item id. Its record ends in \n instead of ";". The verbatim C# string keeps
        /// backslash-n as two characters, which DXL then reads as a newline escape.
        /// </summary>
        public const string GetObjectById =
            @"
            Item it = itemFromID(""{1}"");
            if(!null(it)){{
                Module m = read(fullName it, false);
                if(!null(m)){{
                    Object o = object({0}, m);
                    cout << identifier(o) ""--"" level(o) ""--"" number(o);
                    cout << ""--"" o.""Object Heading"" ""-"";
                    cout << ""-"" o.""Object Text"" ""\n"";
                }}
                close(m);
            }}
            flush cout;";

        /// <summary>
        /// Uses the same baseline placeholders as OpenBaseline. After checking that the baseline
        /// exists, it loads that baseline hidden and writes each object in the GetObjectsInModule
        /// layout. It then closes the baseline before the current module.
        /// </summary>
        public const string GetObjectsInBaseline =
            @"
            Baseline b = baseline({0}, {1}, ""{2}"");
            Item it = itemFromID(""{3}"");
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
            flush cout;";

        /// <summary>
        /// Writes one "major--minor--suffix--user--date--annotation;" record for each baseline of
        /// module {0}, in the order the loop yields them.
        /// </summary>
        public const string GetBaselinesinModule =
            @"
            Item it = itemFromID(""{0}"");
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
            flush cout;";

        /// <summary>
        /// Placeholders are {0} project id, {1} folder name, {2} module name, {3} description and
        /// {4} RTF file path. The script makes the project current, then the folder under it,
        /// creating the folder when no item has that path. The bare module name then resolves
        /// inside that folder. An existing item with that name is deleted and purged before the new
        /// module is created, so a rerun replaces it. Only when importRTF returns 0 is the module
        /// saved and "true" produced; the result goes to both print and cout.
        /// </summary>
        public const string CreateModule =
            @"
            string modName = ""{2}"";
            string modDescription = ""{3}"";
            string strRtfPath = ""{4}"";
            string modDirName = ""{1}"";
            string proID = ""{0}"";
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

        /// <summary>
        /// Reads module {0} and writes a header "ModID:… -- ModFullName:…" line, then one block per
        /// history record. Each block opens with a "$Start -- author -- date -- type" line and
        /// closes with "$End". In between comes a detail line: typeName for type changes, attrName
        /// for attribute changes, or absNo for object creation, copy, change or deletion. A
        /// modifyObject record adds $ValueAttrName, $OldValue(…) and $NewValue(…) lines. Any other
        /// history type yields only its $Start and $End lines.
        /// </summary>
        public const string GetModuleInfo = @"
            string modID=""{0}"";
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
            flush cout;";

        /// <summary>
        /// Opens module {0} for editing, gives every user in userList read access with one set call
        /// each, then closes it. Nothing is written to cout.
        /// </summary>
        public const string SetModuleReadOnly = @"
            string modID=""{0}"";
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
            }}";

        /// <summary>
        /// Placeholders are reversed compared with most templates: {0} is the user name and {1} the
        /// module item id. The result starts as "true" and becomes "false" only when set returns an
        /// error string.
        /// </summary>
        public const string SetModuleWrite = @"
            string modID=""{1}"";
            string uName=""{0}"";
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
            flush cout;";

        /// <summary>
        /// Works like SetModuleWrite, but {2} is pasted in bare as the DXL access-right value.
        /// Formatting it with write therefore yields the same script as SetModuleWrite. The value
        /// must be a DXL expression, not a quoted string.
        /// </summary>
        public const string SetModuleRight = @"
            string modID=""{1}"";
            string uName=""{0}"";
            Item it = itemFromID (modID);
            string strRet = ""true"";
            if(!null(it)){{
                Module m = edit(fullName it);
                if(!null(m)){{
                    string err = set(m,{2},uName);
                    if(!null(err)){{
                        strRet =""false"";
                    }}
                    close(m);
                }}
            }}
            cout << strRet;
            flush cout;";

        /// <summary>
        /// Backs up module {0}. The script copies the module under a fixed temporary name in its
        /// project and moves the copy into the /Belrato folder. It then deletes and purges any
        /// earlier item there with the module's own name, and renames the copy to that name. So
        /// /Belrato keeps one backup per module name, with each run replacing the last. Nothing is
        /// written to cout.
        /// </summary>
        public const string BackupMod = @"
            string modID=""{0}"";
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
                        Folder f = folder(""/Belrato"");
                        current = f;
                        move(mnTo, f);
                        string strNewName = ""/Belrato/"" oldName;
                        Item itm = item (strNewName);
                        if(!null(itm)){{
                            delete (itm);
                            purge (itm);
                        }}
                        ModName_ modN = module(""/Belrato/"" newName);
                        rename(modN, oldName, Description);
                    }}
                }}
            }}";
        /// <summary>
        /// Restores module {0} from /Belrato/&lt;name&gt;, the place BackupMod fills. When the live
        /// module sits in a folder, it is deleted and purged and the backup is moved into that
        /// folder. When its parent is a project, the project is turned into a folder for the move
        /// and converted back afterwards. "true" is written only after a move; a missing backup
        /// leaves "false".
        /// </summary>
        public const string RollBackMod = @"
            string modID =""{0}"";
            Item it = itemFromID (modID);
            string retStr=""false"";
            if(!null(it)){{
                string oldFullName = fullName (it);
                string oldName = name (it);
                ModName_ mnFrom = module(""/Belrato/"" oldName);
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
            flush cout;";

        /// <summary>
        /// {0} project id, {1} folder path and {2} module name form the path checked. For example,
        /// project /Plant, folder Req and module SRS give /Plant/Req/SRS. The script writes "true"
        /// only if a module exists there.
        /// </summary>
        public const string ExistsMod = @"
            string proID = ""{0}"";
            string strDirPath = ""{1}"";
            string modName = ""{2}"";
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

        /// <summary>
        /// Builds the path as ExistsMod does, then deletes and purges the module when canDelete
        /// allows it. The result starts as "true", so a missing project or module also writes
        /// "true"; only a refusal from canDelete writes "false".
        /// </summary>
        public const string DeleteMod = @"
            string proID = ""{0}"";
            string strDirPath = ""{1}"";
            string modName = ""{2}"";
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

        /// <summary>
        /// Opens the module at the ExistsMod path for editing without a window, soft-deletes every
        /// object the loop visits and saves. Soft deletion marks objects deleted without purging
        /// them. As in DeleteMod, the result is "false" only when canDelete refuses.
        /// </summary>
        public const string EmptyMod = @"
            string proID = ""{0}"";
            string strDirPath = ""{1}"";
            string modName = ""{2}"";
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

        /// <summary>
        /// Writes the unique id of the module at the ExistsMod path, or nothing when the project or
        /// module is missing.
        /// </summary>
        public const string GetModId = @"
            string proID = ""{0}"";
            string strDirPath = ""{1}"";
            string modName = ""{2}"";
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

        /// <summary>
        /// Writes the unique id of the module at the ExistsMod path, creating the module first when
        /// it is absent. The project is made current so that folder {1} resolves inside it, and the
        /// folder is created if missing. The module is then created with description {3}, and its
        /// id is written before it is closed. Empty output means the project id failed or creation
        /// returned null.
        /// </summary>
        public const string CreateNewOrOldModId = @"
            string proID = ""{0}"";
            string strDirPath = ""{1}"";
            string modName = ""{2}"";
            string modDescription = ""{3}"";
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

        /// <summary>
        /// Appends an object to module {0} at level {1}, with heading {2}, short text {3} and text
        /// {4}. A 2 by 11 array, indexed by level 0 to 10, keeps per level the number and absolute
        /// number of the last object met. The branches treat o as the module's last object. At the
        /// same level, the new object goes after o, and one level deeper it goes below o. At a
        /// shallower level it goes after the array's object at that level: last at level 3, wanted
        /// 1, slot 12, so it follows object 12.
        /// </summary>
        public const string AppendObjectToModule = @"
                string modID = ""{0}"";
                int modLevel = {1};
                string objHeading = ""{2}"";
                string objShortText = ""{3}"";
                string objText = ""{4}"";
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
    }
}
