/*
 * Loads a radar or electronic-warfare library by reflection and drives one run of it from string
 * parameters. A fixed table lists, for each kind, the DLL, main type, set methods and get methods.
 * Action picks the matching entry, calls each set method with an object deserialized from JSON,
 * then calls each get method with a fresh object and keeps its JSON in Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace BelreVan.ScriptExcute.CommandScript
{
    public class CommandEwAndRadar
    {

        public CommandEwAndRadar() {
            Init();
        }

        /// <summary>
        /// Filled once by Init from the constructor; Action only reads it.
        /// </summary>
        List<CommandStruct> _commands { get; set; }

        private void Init() {
            _commands = new List<CommandStruct>() {
                //雷达
                new CommandStruct() {
                    TypeName="Radar",
                    MainTypeName= "RadarLibrary",
                    DllFilePath=System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Extend\\EwAndRadar\\x64\\CLRLibrary.dll"),
                    SetMethodList=new List<string>(){ "SetRdrInitPara","SetRdrInputInfo"},
                    GetMethodList=new List<string>(){ "GetRdrOutputInfo"},
                },
                 //电子战
                new CommandStruct() {
                    TypeName="Ew",
                    MainTypeName= "EwLibrary",
                    DllFilePath=System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,@"Extend\EwAndRadar\x64\CLRLibrary.dll"),
                    SetMethodList=new List<string>(){ "SetEwsInit","SetEwsDataIn"},
                    GetMethodList=new List<string>(){ "GetEwsDataOut"},
                }

            };     
        
        }

        public void Action(Dictionary<String, string> paramsDic, string type)
        {
            // If no entry matches, Action returns without touching Result.
            var command = _commands.FirstOrDefault(c=>string.Equals(c.TypeName,type,StringComparison.CurrentCultureIgnoreCase));
            if (command != null)
            {
                var assembly = Assembly.LoadFrom(command.DllFilePath);
                var types = assembly.GetTypes();

                var mainClassType = types.FirstOrDefault(c => c.Name == command.MainTypeName);
                if (mainClassType != null)
                {
                    object mainClassObj = Activator.CreateInstance(mainClassType);
                    //执行方法
                    foreach (var item in command.SetMethodList)
                    {
                        // Keys are the method names lowercased, e.g. "setrdrinitpara"; a missing
                        // key throws KeyNotFoundException.
                        var paramStr = paramsDic[item.ToLower()];
                        // The value is "TypeName,json"; splitting into at most two parts keeps
                        // commas inside the JSON, so "Para,{"a":1,"b":2}" gives "Para" and the
                        // whole object. With no comma, strTemp[1] throws.
                        var strTemp = paramStr.Split(new char[] { ',' }, 2);
                        var strType = strTemp[0];
                        var jsonString = strTemp[1];
                        //获取
                        var tempType = types.FirstOrDefault(c => c.Name.ToLower() == strType.ToLower());
                        if (tempType != null)
                        {
                            object v = JsonConvert.DeserializeObject(jsonString, tempType);
                            var m = mainClassType.GetMethod(item);
                            if (m != null)
                                m.Invoke(mainClassObj, new object[] { v });
                        }

                    }
                    foreach (var item in command.GetMethodList)
                    {
                        // For get methods the value is only a type name, with no JSON.
                        var getStrType = paramsDic[item.ToLower()];
                        var tempType = types.FirstOrDefault(c => c.Name.ToLower() == getStrType.ToLower());
                        if (tempType != null)
                        {
                            object v = Activator.CreateInstance(tempType);
                            var m = mainClassType.GetMethod(item);
                            if (m != null)
                            {
                                // The method fills the argument object in place, so its state
                                // after the call is what gets serialized.
                                m.Invoke(mainClassObj, new object[] { v });
                                var jsonStr = JsonConvert.SerializeObject(v, Newtonsoft.Json.Formatting.Indented);
                                // With several get methods, only the last one's output remains.
                                Result = jsonStr;
                            }
                        }
                    }
                }



            }
        }


        public object Result { get; set; }


    }
}
