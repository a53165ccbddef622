/*
 * Keeps a single DocumentDataRuleConfigService, made on the first call to Instace and returned by
 * every later call, whose DocumentDataRule can be replaced only from inside the class. A rule view
 * pairs a rule name with a list of items, and each item is an expression with its description.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text.Json.Serialization;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;

namespace GARVELIO.MelveRel.Word.DocTemplate;

public class DocumentDataRuleConfigService
{
    private static DocumentDataRuleConfigService instace;
   
    private DocumentDataRuleConfigService()
    {
    }
    
    public static DocumentDataRuleConfigService Instace()
    {
        if (instace == null)
        {
            instace = new DocumentDataRuleConfigService();
        }
        return instace;
    }

    public DocumentDataRuleView DocumentDataRule { get; private set; }

}

[Serializable]
public class DocumentDataRuleView
{
    /// <summary>
    /// 规则名称
    /// </summary>
    public string DataRuleName { get; set; }

    /// <summary>
    /// 规则Item 集合
    /// </summary>
    public List<DataRuleItem> DocumentDataRuleItems { get; set; }

    public DocumentDataRuleView() {
        // Starts empty, so callers can add items without a null check.
        DocumentDataRuleItems = new List<DataRuleItem>();
        
    }
}

[Serializable]
public class DataRuleItem {
    public string Express { get; set; }
    public string Description { get; set; }
}
