// The ReqManager stand-in's store (see Program.cs): what the server holds, kept in memory and
// written to its JSON file after every change.
using System.Security.Cryptography;
using System.Text.Json;

namespace MelveRel.ReqManager;

public class ReqManagerStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly object gate = new();

    public List<Account> Accounts { get; set; } = new();
    public List<string> Tokens { get; set; } = new();
    public List<Document> Documents { get; set; } = new();
    public List<StoredFile> Files { get; set; } = new();
    public List<ClientSession> Sessions { get; set; } = new();
    public int LastId { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public string FileName { get; private set; }

    /// <summary>A new store holds one account, admin with password 123456.</summary>
    public static ReqManagerStore Load(string fileName)
    {
        var store = File.Exists(fileName)
            ? JsonSerializer.Deserialize<ReqManagerStore>(File.ReadAllText(fileName)) ?? new ReqManagerStore()
            : new ReqManagerStore { Accounts = { new Account { UserName = "admin", Password = "123456" } } };
        store.FileName = fileName;
        store.Save();
        return store;
    }

    /// <summary>A new token for an account of the store, null for a wrong user name or password.</summary>
    public string SignIn(string userName, string password)
    {
        lock (gate)
        {
            if (!Accounts.Any(o => o.UserName == userName && o.Password == password)) return null;
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            Tokens.Add(token);
            Save();
            return token;
        }
    }

    public bool HasToken(string token)
    {
        lock (gate) return Tokens.Contains(token);
    }

    public Document FindDocument(string id)
    {
        lock (gate) return Documents.FirstOrDefault(o => o.Id == id);
    }

    public StoredFile FindFile(string id)
    {
        lock (gate) return Files.FirstOrDefault(o => o.Id == id);
    }

    /// <summary>A new document, or the new content of the document of that name.</summary>
    public Document SaveDocument(string name, byte[] content)
    {
        lock (gate)
        {
            var document = Documents.FirstOrDefault(o => o.Name == name);
            if (document == null)
            {
                document = new Document { Id = NextId("D"), Name = name };
                Documents.Add(document);
            }
            document.Content = Convert.ToBase64String(content);
            document.UpdatedAt = DateTime.Now;
            Save();
            return document;
        }
    }

    public StoredFile SaveFile(string name, byte[] content)
    {
        lock (gate)
        {
            var file = new StoredFile { Id = NextId("F"), Name = name, Content = Convert.ToBase64String(content) };
            Files.Add(file);
            Save();
            return file;
        }
    }

    public void StartSession(ClientSession session)
    {
        lock (gate)
        {
            session.StartedAt = DateTime.Now;
            Sessions.RemoveAll(o => o.Uuid == session.Uuid);
            Sessions.Add(session);
            Save();
        }
    }

    /// <summary>The model view is kept with each document as its latest submission.</summary>
    public void Submit(IEnumerable<string> documentIds, string uuid, JsonElement? models)
    {
        lock (gate)
        {
            foreach (var document in Documents.Where(o => documentIds.Contains(o.Id)))
            {
                document.Submission = new Submission { Uuid = uuid, SubmittedAt = DateTime.Now, DataModels = models };
            }
            Save();
        }
    }

    private string NextId(string prefix) => prefix + (++LastId);

    private void Save()
    {
        File.WriteAllText(FileName, JsonSerializer.Serialize(this, Options));
    }
}

public class Account
{
    public string UserName { get; set; }
    public string Password { get; set; }
}

/// <summary>A requirement document: the ReqIF file it was uploaded as (Base64) and what was last submitted for it.</summary>
public class Document
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Content { get; set; }
    public DateTime UpdatedAt { get; set; }
    public Submission Submission { get; set; }
}

public class Submission
{
    public string Uuid { get; set; }
    public DateTime SubmittedAt { get; set; }
    public JsonElement? DataModels { get; set; }
}

public class StoredFile
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Content { get; set; }
}

public class ClientSession
{
    public string Uuid { get; set; }
    public string ObjectId { get; set; }
    public string Ip { get; set; }
    public string Port { get; set; }
    public string Mac { get; set; }
    public DateTime StartedAt { get; set; }
}
