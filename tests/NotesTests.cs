/*
 * Builds the notes project's Notes target once and reads its MIF output to check four things:
 * where each kind of note lands, how expanding text and popups come out under different targets,
 * whether viewing the book runs the given command with the book's path, and when a language
 * warning is logged. Tests that use the Notes target share the lazily built runner. Every other
 * target is built from a fresh copy on each call. The class belongs to the HostSettings
 * collection, so its builds never run in parallel with the other classes that set the host
 * environment variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>Notes, viewing the output, the language check (tests/data/notes).</summary>
    [Collection("HostSettings")]
    public class NotesTests
    {
        /// <summary>
        /// Lazy builds the Notes target only on first use, so every test that reads Notes output
        /// shares one build and one output folder.
        /// </summary>
        static readonly Lazy<ProjectRunner> sRun = new Lazy<ProjectRunner>(() => ProjectRunner.Build("notes", "Notes"));

        /// <summary>Asserts that the parts occur in the text in this order.</summary>
        static void AssertOrder(string text, params string[] parts)
        {
            // at is where the next search starts, so each part must begin after the end of the
            // previous match. For example, text "ab-ab" with parts "ab", "ab" matches at 0, sets
            // at to 2, then finds the second at 3.
            int at = 0;
            foreach (string part in parts)
            {
                int next = text.IndexOf(part, at, StringComparison.Ordinal);
                // This fails on the first part not found at or after at, and the message names
                // that part.
                Assert.True(next >= 0, "'" + part + "' missing or out of order");
                at = next + part.Length;
            }
        }

        [Fact]
        public void Notes_EachPositionLandsWhereItSays()
        {
            // Page note in the flow's Notes; topic note after its topic, section note at the section break.
            AssertOrder(sRun.Value.Mif("One.fm"), "<ID 102>", "`footnoteBlock'", "`PageNote'", "end of Notes",
                "<String `Page'>", "<FNote 102>", "`AfterA'", "`footnotesBlock'", "`TopicNote'", "`footnotesBlock'", "`SectionNote'");
            // Chapter note (format {r}) at the next chapter break, in the last file of the chapter.
            AssertOrder(sRun.Value.Mif("B.fm"), "`footnotesBlock'", "<String `i '>", "`ChapterNote'");
            // Book note at the endnotes proxy; a topic note's p children all leave the main text.
            AssertOrder(sRun.Value.Mif("Two.fm"), "`P1'", "`P2'", "end of Notes", "`Two'", "<String ` x'>", "`Last'",
                "`endnotesProxy'", "`BookNote'", "`footnotesBlock'", "`N1'", "`N2'");
        }

        [Theory]
        [InlineData("Notes", "`ExpBody'", "` DropBody'", "` PopBody'", "end of Notes", "`ExpHead'", "<FNote 102>", "` end.'")]
        [InlineData("Expand", "`ExpHead'", "`ExpBody'", "` end.'", "`DropHead'", "` DropBody'", "`PopHead'", "` PopBody'")]
        [InlineData("Remove", "`ExpHead'", "` end.'", "`DropHead'", "`PopHead'", "` end.'")]
        public void ExpandingTextAndPopupsFollowTheTarget(string target, params string[] order)
        {
            // Only the Notes target reuses the shared build; Expand and Remove each need their own
            // build because the output depends on the target.
            string mif = target == "Notes" ? sRun.Value.Mif("B.fm") : ProjectRunner.Build("notes", target).Mif("B.fm");
            AssertOrder(mif, order);
            // FNote markers appear only under the Notes target, and PopBody text is kept by every
            // target except Remove.
            Assert.Equal(target == "Notes", mif.Contains("<FNote"));
            Assert.Equal(target != "Remove", mif.Contains("PopBody"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ViewOpensTheBookWithTheCommand(bool commandExists)
        {
            // The Guid gives each run its own folder, so repeated runs never find an old "viewed"
            // file.
            string folder = Path.Combine(Path.GetTempPath(), "view-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "open.sh");
            // The script writes its first argument to a side file and then renames that file to
            // "viewed", so "viewed" exists only once its content is complete.
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > \"$0.txt\" && mv \"$0.txt\" \"" + folder + "/viewed\"\n");
            // The script must be executable before ViewFinalTarget runs it; this relies on a chmod
            // command being on the path.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();

            Assert.EndsWith("Notes.book", sRun.Value.Output.Files[0].ToFileSystemPath());
            // The result is expected to be true only when the command file exists; pointing at a
            // missing path must give false.
            Assert.Equal(commandExists, sRun.Value.Compiler.ViewFinalTarget(sRun.Value.Output.Files[0],
                commandExists ? script : Path.Combine(folder, "missing")).Result);
            string viewed = Path.Combine(folder, "viewed");
            // The command may finish after ViewFinalTarget returns, so this polls up to 100 times
            // at 50 ms, about 5 seconds; the loop is skipped entirely when there is no command.
            for (int i = 0; commandExists && i < 100 && !File.Exists(viewed); i++)
            {
                Thread.Sleep(50);
            }
            if (commandExists)
            {
                // Trim removes the newline that echo adds after the path.
                Assert.Equal(Path.Combine(sRun.Value.OutputFolder, "Notes.book"), File.ReadAllText(viewed).Trim());
            }
        }

        [Theory]
        [InlineData("Thai", true)]
        [InlineData("None", false)]
        [InlineData("Notes", false)]
        public void UnsupportedLanguageIsWarned(string target, bool warned)
        {
            ProjectRunner run = target == "Notes" ? sRun.Value : ProjectRunner.Build("notes", target);
            // Only the Thai target is expected to log warning 100001; the None and Notes targets
            // must not.
            Assert.Equal(warned, run.WarningIds().Contains(100001));
        }
    }
}
