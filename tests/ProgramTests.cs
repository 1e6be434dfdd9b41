/*
 * Tests a command-line program that writes a manifest of a source folder's files. Each test runs
 * the built program as a child process inside a fresh temporary folder, then checks the manifest
 * file and the console output. Helpers create the folder, write the files and compute each
 * expected manifest line, and each test deletes its folder at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace BuildResourcesList.Tests
{
    public class ProgramTests
    {
        // Runs the built program beside this test, so it reads its own BuildResourcesList.dll.config.
        static string Run(string workingDirectory, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = workingDirectory };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BuildResourcesList.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Standard output is read to its end before waiting, so a full output pipe cannot
            // stall the child while the test waits on it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The program must exit with 0 even when it rejects its arguments.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "brl" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Write(string folder, string path, string text)
        {
            string full = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            // The expected line is the relative path, the lowercase MD5 hex of the bytes on disk
            // and the text length, separated by tabs; the length matches the byte count only
            // because every test text is ASCII.
            return path + "\t" + Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(full))) + "\t" + text.Length;
        }

        [Fact]
        public void WritesManifestOfListedFiles()
        {
            string folder = NewFolder();
            var expected = new[]
            {
                Write(folder, "a.txt", "hello"),
                Write(folder, "sub/b.png", "12345678"),
                Write(folder, "sub/deep/c", ""),
            };
            // None of these may appear in the manifest: a .meta file, anything under .git, and the
            // manifest file itself.
            Write(folder, "sub/skip.meta", "meta");
            Write(folder, ".git/d.txt", "hidden");
            Write(folder, "files.txt", "old manifest");

            // "." is the source folder given relative to the folder the program runs in.
            foreach (string root in new[] { folder, "." })
            {
                Run(folder, root, "files.txt");

                var lines = File.ReadAllLines(Path.Combine(folder, "files.txt"));
                // Both sides are sorted, so the program may list files in any order, but each
                // listed path must start with a slash.
                Assert.Equal(expected.Select(l => "/" + l).OrderBy(l => l), lines.OrderBy(l => l));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RejectsBadArgumentsAndMissingFolder()
        {
            string folder = NewFolder();
            Assert.Contains("参数不正确", Run(folder, folder));
            string missing = Path.Combine(folder, "missing");
            Assert.Contains("源路径不正确", Run(folder, missing, "files.txt"));
            // A rejected run must leave the folder empty, so it creates no manifest file.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
            Directory.Delete(folder, true);
        }
    }
}
