/*
 * Tests CoreKit's Url, FileSystem and StringList without building a project. The tests cover Url
 * equality and hashing across different spellings, resolution between absolute and relative forms,
 * and round trips through ToString. They also cover scheme detection, malformed input, reading
 * files and embedded resources, and list splitting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.Tests
{
    public class CoreKitTests
    {
        [Theory]
        [InlineData("/p/Content/Topic.htm", "file:///p/Content/Topic.htm")]
        [InlineData("/p/Content/My Topic.htm", "file:///p/Content/My%20Topic.htm")]
        [InlineData("/p/Content/./Sub/../Topic.htm#a", "file:///p//Content/Topic.htm#a")]
        [InlineData("HTTP://example.com/x", "http://example.com/x")]
        public void UrlSpellingsAreEqualAndHashAlike(string a, string b)
        {
            Url x = new Url(a);
            // y is parsed as written with NoTransform, while the default parse turns x's path into
            // a file URL. For example, ./Sub/../ together with the doubled slash must compare
            // equal, and so must an upper-case HTTP scheme.
            Url y = new Url(b, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
            Assert.Equal(x, y);
            Assert.Equal(x.GetHashCode(), y.GetHashCode());
            // The dictionary lookup succeeds only if Equals and GetHashCode agree across the two
            // spellings.
            Assert.True(new Dictionary<IUrl, int> { { x, 1 } }.ContainsKey(y));
        }

        [Theory]
        [InlineData("/p/Topic.htm", "/p/Topic.htm#a")]
        [InlineData("/p/Topic.htm", "/p/topic.htm")]
        [InlineData("/p/Topic.htm", "Topic.htm")]
        public void UrlsThatDifferAreNotEqual(string a, string b)
        {
            // A fragment, a change of case in the path or a relative form each makes the URLs
            // unequal.
            Assert.NotEqual(new Url(a), new Url(b));
        }

        [Theory]
        [InlineData("Other.htm#b", "/p/Content/", "file:///p/Content/Other.htm#b")]
        [InlineData("../Images/a b.png", "/p/Content/Topic.htm", "file:///p/Images/a%20b.png")]
        [InlineData("#b", "/p/Content/Topic.htm", "file:///p/Content/Topic.htm#b")]
        [InlineData("http://example.com/x", "/p/Content/", "http://example.com/x")]
        public void ToAbsoluteResolvesAgainstBase(string href, string baseUrl, string expected)
        {
            Url url = new Url(href, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute);
            // A bare #b keeps the base file and sets the fragment. ../ climbs from the folder of
            // the base file, and the space comes back as %20.
            Assert.Equal(expected, url.ToAbsolute(new Url(baseUrl)).ToString());
        }

        [Theory]
        [InlineData("/p/Content/Topic.htm#x", "/p/", "Content/Topic.htm#x")]
        [InlineData("/p/Images/a.png", "/p/Content/", "../Images/a.png")]
        public void ToRelativeWalksFromBaseFolder(string url, string baseUrl, string expected)
        {
            IUrl relative = new Url(url).ToRelative(new Url(baseUrl));
            Assert.Equal(expected, relative.ToString());
            // Resolving the relative result against the same base must give back the original; for
            // example, ../Images/a.png from /p/Content/ returns to /p/Images/a.png.
            Assert.Equal(new Url(url), relative.ToUrl().ToAbsolute(new Url(baseUrl)));
        }

        [Theory]
        [InlineData("file:///p/My%25 Topic.htm#bm")]
        [InlineData("resources:FrameCompiler/Book.mif")]
        [InlineData("mailto:someone@example.com")]
        [InlineData("javascript:void(0)")]
        [InlineData("../a/b.htm#c")]
        public void ToStringParsesBackToEqualUrl(string text)
        {
            Url url = new Url(text);
            Assert.False(url.IsEmpty);
            // Reparsing the printed form with UrlParseOptions.None must give an equal Url,
            // including the escaped % and the space in the first case.
            Assert.Equal(url, new Url(url.ToString(), UrlParseOptions.None));
        }

        [Theory]
        [InlineData("javascript:void(0)", "javascript", true)]
        [InlineData("mailto:a@b.c", "mailto", true)]
        [InlineData("Topic.htm#x", "", false)]
        [InlineData("file:///p/Topic.htm", "file", false)]
        public void SchemeDecidesExternal(string text, string scheme, bool external)
        {
            Url url = new Url(text);
            Assert.Equal(scheme, url.Scheme);
            // Relative links have an empty scheme. javascript and mailto are external, and file
            // URLs are not.
            Assert.Equal(external, url.IsExternalFile);
        }

        [Theory]
        [InlineData("")]
        [InlineData("http://")]
        public void MalformedUrlIsEmpty(string text)
        {
            Assert.True(new Url(text, UrlParseOptions.NoTransform, UriKind.RelativeOrAbsolute).IsEmpty);
        }

        [Fact]
        public void OpenReadReadsFilesAndEmbeddedResources()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "x");
            using (StreamReader reader = new StreamReader(FileSystem.Shared.OpenRead(new Url("file://" + path))))
            {
                Assert.Equal("x", reader.ReadToEnd());
            }
            FileSystem.Shared.DeleteFile(new Url(path));
            // Deleting the already deleted file a second time must not throw, or the test fails.
            FileSystem.Shared.DeleteFile(new Url(path));
            Assert.False(File.Exists(path));
            // An unknown resources: name raises FileNotFoundException instead of returning a
            // stream.
            Assert.Throws<FileNotFoundException>(() => FileSystem.Shared.OpenRead(new Url("resources:No/Such.mif")));
            // Every manifest resource of the Url assembly must be reachable through a resources:
            // URL and must be non-empty.
            foreach (string name in typeof(Url).Assembly.GetManifestResourceNames())
            {
                Url url = new Url("resources:" + name);
                Assert.True(url.DoesFileExist());
                using (Stream stream = FileSystem.Shared.OpenRead(url))
                {
                    Assert.True(stream.Length > 0);
                }
            }
        }

        [Theory]
        [InlineData("8.5in  11in", ' ', "8.5in|11in")]
        [InlineData("Animals:Dogs; Cats;", 'K', "Animals:Dogs|Cats")]
        [InlineData("a\n b\r\n \n c", 'N', "a| b| | c")]
        public void StringListSplits(string text, char separator, string expected)
        {
            // The expected splits are as follows. Two spaces give no empty item. 'K' drops the
            // trailing empty item and the space after ';'. 'N' splits on both \n and \r\n and
            // keeps leading spaces.
            Assert.Equal(expected, string.Join("|", new StringList(text, separator, false)));
        }

    }
}
