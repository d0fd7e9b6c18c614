// Stand-in for the Posterous web API, which no longer exists: the data it serves, read once from
// a plain JSON file and then held in memory, with what the calls create added to it.
using System.Text.Json;

namespace PosterousServer;

public class User
{
    public string Name { get; set; }
    public string Password { get; set; }
}

public class Site
{
    public int Id { get; set; }
    public string Owner { get; set; }
    public string Name { get; set; }
    public string Hostname { get; set; }
    public bool Private { get; set; }
    public bool Primary { get; set; }
    public bool CommentsEnabled { get; set; }
}

public class Post
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string Title { get; set; }
    public string Body { get; set; }
    public DateTime Date { get; set; }
    public int Views { get; set; }
    public bool Private { get; set; }
    public string Author { get; set; }
    public string AuthorPic { get; set; }
    public bool CommentsEnabled { get; set; }
    public List<string> Tags { get; set; } = new();
    public List<Medium> Media { get; set; } = new();
    public List<Comment> Comments { get; set; } = new();
}

public class Medium
{
    public int Id { get; set; }
    public string Type { get; set; }
    /// <summary>In the data file, the medium's file beside it; the bytes are read at start.</summary>
    public string File { get; set; }
    public byte[] Content { get; set; }
}

public class Comment
{
    public int Id { get; set; }
    public string Body { get; set; }
    public DateTime Date { get; set; }
    public string Author { get; set; }
    public string Email { get; set; }
    public string AuthorPic { get; set; }
}

public class Store
{
    public List<User> Users { get; set; } = new();
    public List<Site> Sites { get; set; } = new();
    public List<Post> Posts { get; set; } = new();

    /// <summary>Guards every read and change, since requests run in parallel.</summary>
    public readonly object Lock = new();

    private readonly Dictionary<string, int> m_tagIds = new(StringComparer.OrdinalIgnoreCase);
    private int m_lastId;

    public static Store Load(string dataFile)
    {
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        var folder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
        foreach (var medium in store.Posts.SelectMany(p => p.Media))
            medium.Content = File.ReadAllBytes(Path.Combine(folder, medium.File));
        store.m_lastId = store.Posts.Select(p => p.Id)
            .Concat(store.Posts.SelectMany(p => p.Media.Select(m => m.Id).Concat(p.Comments.Select(c => c.Id))))
            .DefaultIfEmpty(0).Max();
        return store;
    }

    public int NextId() => ++m_lastId;

    /// <summary>A tag keeps the id it was first given.</summary>
    public int TagId(string tag)
    {
        if (!m_tagIds.TryGetValue(tag, out var id))
            m_tagIds[tag] = id = m_tagIds.Count + 1;
        return id;
    }

    /// <summary>The short code of a post's link, its id in base 36; getpost takes it back.</summary>
    public static string ShortCode(int id)
    {
        const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
        var code = "";
        for (; id > 0; id /= 36)
            code = digits[id % 36] + code;
        return code;
    }

    public Post PostByCode(string code) => Posts.FirstOrDefault(p => ShortCode(p.Id) == code);

    /// <summary>The type that the service sends for a file, by its extension.</summary>
    public static string MediumType(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
    {
        ".png" or ".jpg" or ".jpeg" or ".gif" => "image",
        ".mp3" or ".wav" or ".ogg" => "audio",
        ".mp4" or ".mov" or ".avi" => "video",
        _ => "file"
    };
}
