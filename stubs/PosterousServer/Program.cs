// Stand-in for the Posterous web API, which no longer exists: the calls that the library makes,
// answered from the server's own data. Start it with
//   dotnet run --project stubs/PosterousServer --urls http://127.0.0.1:5080
// and point the library at it with POSTEROUS_API_URL=http://127.0.0.1:5080/api/
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace PosterousServer;

public static class StandInServer
{
    public const string BAD_CREDENTIALS = "3001";
    public const string BAD_SITE = "3002";
    public const string BAD_POST = "3003";
    public const int DEFAULT_POSTS = 10;
    public const int MAX_POSTS = 50;

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The setting DataFile names the data to serve; by default the file in data/ beside the server.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var store = Store.Load(builder.Configuration["DataFile"]
                               ?? Path.Combine(AppContext.BaseDirectory, "data", "posterous.json"));
        var app = builder.Build();

        var calls = new Dictionary<string, Func<Call, Store, object>>
        {
            ["getsites"] = GetSites,
            ["readposts"] = ReadPosts,
            ["gettags"] = GetTags,
            ["newpost"] = NewPost,
            ["updatepost"] = UpdatePost,
            ["newcomment"] = NewComment,
            ["getpost"] = GetPost,
        };
        foreach (var (name, handler) in calls)
        {
            app.MapMethods("/api/" + name, new[] { "GET", "POST" }, async (HttpContext context) =>
            {
                var call = await Call.Read(context, store);
                XElement reply;
                lock (store.Lock)
                {
                    try
                    {
                        reply = new XElement("rsp", new XAttribute("stat", "ok"), handler(call, store));
                    }
                    catch (CallFailed failed)
                    {
                        reply = new XElement("rsp", new XAttribute("stat", "fail"),
                            new XElement("err", new XAttribute("code", failed.Code), new XAttribute("msg", failed.Message)));
                    }
                }
                return Results.Text(reply.ToString(), "text/xml", Encoding.UTF8);
            });
        }

        app.MapGet("/files/{id:int}/{name}", (int id, string name) =>
        {
            lock (store.Lock)
            {
                var medium = store.Posts.SelectMany(p => p.Media).FirstOrDefault(m => m.Id == id);
                return medium == null ? Results.NotFound() : Results.Bytes(medium.Content, "application/octet-stream");
            }
        });
        return app;
    }

    private static XElement[] GetSites(Call call, Store store)
    {
        var user = call.RequireUser();
        return store.Sites.Where(s => s.Owner == user.Name).Select(site => new XElement("site",
            new XElement("id", site.Id),
            new XElement("name", site.Name),
            new XElement("url", call.BaseUrl + "/" + site.Hostname),
            new XElement("private", site.Private),
            new XElement("primary", site.Primary),
            new XElement("commentsenabled", site.CommentsEnabled),
            new XElement("num_posts", store.Posts.Count(p => p.SiteId == site.Id)))).ToArray();
    }

    private static XElement[] ReadPosts(Call call, Store store)
    {
        var site = call.FindSite(null);
        var tag = call.Field("tag");
        var count = Math.Clamp(call.Number("num_posts") ?? DEFAULT_POSTS, 0, MAX_POSTS);
        var page = Math.Max(call.Number("page") ?? 1, 1);
        return store.Posts
            .Where(p => p.SiteId == site.Id && (tag == null || p.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase)))
            .OrderByDescending(p => p.Date).ThenByDescending(p => p.Id)
            .Skip((page - 1) * count).Take(count)
            .Select(p => PostElement(call, store, p)).ToArray();
    }

    private static XElement[] GetTags(Call call, Store store)
    {
        var site = call.FindSite(null);
        return store.Posts.Where(p => p.SiteId == site.Id).SelectMany(p => p.Tags)
            .GroupBy(t => t, StringComparer.OrdinalIgnoreCase)
            .Select(g => new XElement("tag",
                new XElement("tag_string", g.Key),
                new XElement("id", store.TagId(g.Key)),
                new XElement("count", g.Count()))).ToArray();
    }

    private static XElement NewPost(Call call, Store store)
    {
        var site = call.FindSite(call.RequireUser());
        var date = call.Field("date");
        var post = new Post
        {
            Id = store.NextId(),
            SiteId = site.Id,
            Title = call.Field("title") ?? "",
            Body = call.Field("body") ?? "",
            Date = date == null ? DateTime.UtcNow : DateTimeOffset.Parse(date, CultureInfo.InvariantCulture).UtcDateTime,
            Private = call.Field("private") == "1",
            Author = call.User.Name,
            CommentsEnabled = site.CommentsEnabled,
            Tags = (call.Field("tags") ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
        };
        call.AddMedia(post);
        store.Posts.Add(post);
        return SavedPostElement(call, store, post);
    }

    private static XElement UpdatePost(Call call, Store store)
    {
        var post = call.FindPost(call.RequireUser());
        post.Title = call.Field("title") ?? post.Title;
        post.Body = call.Field("body") ?? post.Body;
        call.AddMedia(post);
        return SavedPostElement(call, store, post);
    }

    private static XElement NewComment(Call call, Store store)
    {
        call.RequireUser();
        var post = call.FindPost(null);
        var comment = new Comment
        {
            Id = store.NextId(),
            Body = call.Field("comment") ?? "",
            Date = DateTime.UtcNow,
            Author = call.Field("name") ?? call.User.Name,
            Email = call.Field("email"),
        };
        post.Comments.Add(comment);
        return new XElement("comment",
            new XElement("id", comment.Id),
            new XElement("body", comment.Body),
            new XElement("date", comment.Date),
            new XElement("author", comment.Author));
    }

    private static XElement GetPost(Call call, Store store)
    {
        var post = store.PostByCode(call.Field("id") ?? "") ?? throw new CallFailed(BAD_POST, "Invalid post id");
        return PostElement(call, store, post);
    }

    private static XElement PostElement(Call call, Store store, Post post)
    {
        return new XElement("post",
            new XElement("url", ShortUrl(call, post)),
            new XElement("link", LongUrl(call, store, post)),
            new XElement("title", post.Title),
            new XElement("id", post.Id),
            new XElement("body", post.Body),
            new XElement("date", post.Date),
            new XElement("views", post.Views),
            new XElement("private", post.Private),
            new XElement("author", post.Author),
            new XElement("authorpic", post.AuthorPic ?? ""),
            new XElement("commentsenabled", post.CommentsEnabled),
            post.Tags.Select(t => new XElement("tag", t)),
            post.Media.Select(m => new XElement("media",
                new XElement("type", m.Type),
                new XElement("url", call.BaseUrl + "/files/" + m.Id + "/" + Path.GetFileName(m.File)),
                new XElement("filesize", m.Content.Length))),
            post.Comments.Select(c => new XElement("comment",
                new XElement("id", c.Id),
                new XElement("body", c.Body),
                new XElement("date", c.Date),
                new XElement("author", c.Author),
                new XElement("authorpic", c.AuthorPic ?? ""))));
    }

    private static XElement SavedPostElement(Call call, Store store, Post post) => new XElement("post",
        new XElement("id", post.Id),
        new XElement("title", post.Title),
        new XElement("url", ShortUrl(call, post)),
        new XElement("longurl", LongUrl(call, store, post)),
        new XElement("commentsenabled", post.CommentsEnabled));

    private static string ShortUrl(Call call, Post post) => call.BaseUrl + "/p/" + Store.ShortCode(post.Id);

    private static string LongUrl(Call call, Store store, Post post) =>
        call.BaseUrl + "/" + store.Sites.First(s => s.Id == post.SiteId).Hostname + "/" + post.Id;
}

/// <summary>A reply with stat fail and this code and message.</summary>
public class CallFailed(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}

/// <summary>One request's fields, files and Basic credentials.</summary>
public class Call
{
    private IFormCollection m_form;
    private IQueryCollection m_query;
    private Store m_store;

    public string BaseUrl { get; private set; }
    public User User { get; private set; }

    public static async Task<Call> Read(HttpContext context, Store store)
    {
        var request = context.Request;
        var call = new Call
        {
            BaseUrl = request.Scheme + "://" + request.Host,
            m_query = request.Query,
            m_store = store,
            m_form = request.HasFormContentType ? await request.ReadFormAsync() : null,
        };
        var header = request.Headers.Authorization.ToString();
        if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
            lock (store.Lock)
                call.User = store.Users.FirstOrDefault(u => pair.Length == 2 && u.Name == pair[0] && u.Password == pair[1]);
        }
        return call;
    }

    public string Field(string name) =>
        m_form != null && m_form.TryGetValue(name, out var value) ? value.ToString()
        : m_query.TryGetValue(name, out var queryValue) ? queryValue.ToString() : null;

    public int? Number(string name) =>
        int.TryParse(Field(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : null;

    public User RequireUser() =>
        User ?? throw new CallFailed(StandInServer.BAD_CREDENTIALS, "Invalid Posterous email or password");

    /// <summary>The site named by site_id; with a user given, it must be that user's.</summary>
    public Site FindSite(User owner)
    {
        var id = Number("site_id");
        return m_store.Sites.FirstOrDefault(s => s.Id == id && (owner == null || s.Owner == owner.Name))
               ?? throw new CallFailed(StandInServer.BAD_SITE, "Invalid site id");
    }

    /// <summary>The post named by post_id; with a user given, it must be on one of that user's sites.</summary>
    public Post FindPost(User owner)
    {
        var id = Number("post_id");
        return m_store.Posts.FirstOrDefault(p => p.Id == id
                   && (owner == null || m_store.Sites.Any(s => s.Id == p.SiteId && s.Owner == owner.Name)))
               ?? throw new CallFailed(StandInServer.BAD_POST, "Invalid post id");
    }

    /// <summary>Stores each media file part of the request with the post.</summary>
    public void AddMedia(Post post)
    {
        foreach (var file in m_form?.Files.GetFiles("media") ?? Array.Empty<IFormFile>())
        {
            using var content = new MemoryStream();
            file.CopyTo(content);
            post.Media.Add(new Medium
            {
                Id = m_store.NextId(),
                Type = Store.MediumType(file.FileName),
                File = file.FileName,
                Content = content.ToArray(),
            });
        }
    }
}
