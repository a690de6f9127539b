/*
 * Checks that media uploads are turned into HLS playlists with .ts segments under the web root's
 * "stream" folder. Make creates a one-second clip with ffmpeg in a temp file and returns its
 * bytes; Video and Audio give an MP4 and an MP3. One test sends several files per format in one
 * multipart request; the other sends a video in two parts, second half first, then calls
 * concat_file to join and convert them and checks that the playlist and a segment are served over
 * HTTP.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using Xunit;
using static Brimedor.Tests.ApiFixture;

namespace Brimedor.Tests;

/// <summary>
/// Small media files made with ffmpeg for each run.
/// </summary>
[Collection("api")]
public class MediaTests(ApiFixture api)
{
    /// <summary>
    /// ffmpeg must be on the PATH; -y overwrites, -t 1 keeps one second, and the default codecs are
    /// H.264 in yuv420p with AAC audio. The exit code is not read, so a failed run shows up as
    /// ReadAllBytes throwing on a missing file.
    /// </summary>
    private static byte[] Make(string input, string extension, string codecs = "-pix_fmt yuv420p -c:v libx264 -c:a aac")
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        using var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", $"-y -loglevel error {input} -t 1 {codecs} {path}"));
        ffmpeg.WaitForExit();
        var bytes = File.ReadAllBytes(path);
        File.Delete(path);
        return bytes;
    }

    /// <summary>
    /// Mixes a 64x48, 10 fps test pattern with a 440 Hz sine as the audio track.
    /// </summary>
    private static byte[] Video() => Make("-f lavfi -i testsrc=size=64x48:rate=10 -f lavfi -i sine=frequency=440", ".mp4");

    /// <summary>
    /// An 880 Hz sine encoded as MP3 with libmp3lame.
    /// </summary>
    private static byte[] Audio() => Make("-f lavfi -i sine=frequency=880", ".mp3", "-c:a libmp3lame");

    private static ByteArrayContent FilePart(byte[] bytes, string contentType)
    {
        var content = new ByteArrayContent(bytes);
        content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        return content;
    }

    /// <summary>
    /// For id 7 and kind "video" this gives stream/index_7_video/index_7_video.m3u8 under the web
    /// root.
    /// </summary>
    private string Hls(long id, string kind) => Path.Combine(api.WebRoot, "stream", $"index_{id}_{kind}", $"index_{id}_{kind}.m3u8");

    [Fact]
    public async Task UploadJoinsTheFilesOfAFormatAndConvertsEachToHls()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner);
        // Formats and Files repeat as form keys, two files for each of the two formats.
        var form = new MultipartFormDataContent
        {
            { new StringContent("VIDEO"), "Formats" },
            { new StringContent("AUDIO"), "Formats" },
            { FilePart(Video(), "video/mp4"), "Files", "a.mp4" },
            { FilePart(Video(), "video/mp4"), "Files", "b.mp4" },
            { FilePart(Audio(), "audio/mpeg"), "Files", "c.mp3" },
            { FilePart(Audio(), "audio/mpeg"), "Files", "d.mp3" },
        };

        await Json(await owner.Client.PutAsync($"/Articles/upload/{id}", form));

        foreach (var kind in new[] { "video", "audio" })
        {
            // The playlist must name .ts segments and its folder must hold them; a Documents row
            // named index_{id}_{kind} stores the playlist path.
            Assert.Contains(".ts", File.ReadAllText(Hls(id, kind)));
            Assert.NotEmpty(Directory.GetFiles(Path.GetDirectoryName(Hls(id, kind)), "*.ts"));
            Assert.Equal(Hls(id, kind), api.Db(db => db.Documents.Single(d => d.ArticleId == id && d.Name == $"index_{id}_{kind}").Path));
        }
        // A PNG part under VIDEO is refused with FORMAT_NOT_SUPPORDTED in the body.
        var refused = await owner.Client.PutAsync($"/Articles/upload/{id}", new MultipartFormDataContent
        {
            { new StringContent("VIDEO"), "Formats" },
            { FilePart([1, 2, 3], "image/png"), "Files", "d.png" },
        });
        Assert.Contains("FORMAT_NOT_SUPPORDTED", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PartsAreJoinedInOrderThenConvertedAndSetTheVideoUrl()
    {
        var owner = await api.NewUser();
        var id = await api.NewArticle(owner);
        var video = Video();
        // Integer division; video[..half] and video[half..] together cover every byte once.
        var half = video.Length / 2;
        foreach (var (name, bytes) in new[] { ("part2", video[half..]), ("part1", video[..half]) })
            await Json(await owner.Client.PutAsync($"/Articles/upload_by_part/{id}", new MultipartFormDataContent
            {
                { new StringContent("VIDEO"), "Formats" },
                { FilePart(bytes, "video/mp4"), "File", name },
            }));
        // An audio/mp4 part sent under VIDEO is refused with 400.
        var refused = await owner.Client.PutAsync($"/Articles/upload_by_part/{id}", new MultipartFormDataContent
        {
            { new StringContent("VIDEO"), "Formats" },
            { FilePart([1], "audio/mp4"), "File", "part3" },
        });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

        // concat_file takes form fields Extension and Formats.
        await Json(await owner.Client.PostAsync($"/Articles/concat_file/{id}", new FormUrlEncodedContent(new Dictionary<string, string> { ["Extension"] = "mp4", ["Formats"] = "VIDEO" })));

        var videoUrl = (await Json(await owner.Client.GetAsync($"/Articles/{id}"))).GetProperty("videoUrl").GetString();
        // videoUrl is relative to the site root, with no leading slash.
        Assert.Equal($"stream/index_{id}_video/index_{id}_video.m3u8", videoUrl);
        var playlist = await api.Factory.CreateClient().GetStringAsync("/" + videoUrl);
        // Segment names in the playlist are relative to its folder, so the first .ts line is
        // appended to that folder path.
        var segment = playlist.Split('\n').First(line => line.EndsWith(".ts"));
        Assert.Equal(HttpStatusCode.OK, (await api.Factory.CreateClient().GetAsync($"/stream/index_{id}_video/{segment}")).StatusCode);
    }
}
