// Stand-in for OpenStreetMap's Nominatim search service: answers /search/<text> and /search?street=&postalcode=&city=&country=
// from places.csv. Reached as the HTTP proxy: http_proxy=http://127.0.0.1:PORT (tests: WebRequest.DefaultWebProxy).
using System.Net;
using System.Text.Json;
using System.Web;

public static class Nominatim
{
    static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int port)
    {
        var places = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "places.csv")).Skip(1).Select(l => l.Split(',')).ToList();
        string[] keys = { "street", "postalcode", "city", "country" };
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://*:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                var query = context.Request.QueryString;
                var words = HttpUtility.UrlDecode(context.Request.Url.AbsolutePath.Substring("/search".Length)).TrimStart('/')
                    .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                var given = Enumerable.Range(0, 4).Where(i => query[keys[i]] != null).ToList();
                // Hits carry only display_name, lat, lon and boundingbox, with no Content-Type
                // header, whereas Nominatim's JSON also includes ids, class, type and importance.
                if (words.Length == 0 && given.Count == 0)
                    context.Response.StatusCode = 400;
                else
                    context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(places
                        .Where(p => given.All(i => p[i].Equals(query[keys[i]], StringComparison.OrdinalIgnoreCase))
                            && words.All(w => p.Take(4).SelectMany(f => f.Split(' ')).Contains(w, StringComparer.OrdinalIgnoreCase)))
                        .Select(p => new { display_name = string.Join(", ", p.Take(4).Where(f => f != "")), lat = p[4], lon = p[5], boundingbox = p[6..] })));
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }
}
