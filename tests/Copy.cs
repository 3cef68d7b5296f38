/*
 * Starts a separate process running Start.dll through dotnet, sends it lines on standard input and
 * collects its standard output in a shared list filled from the output event thread. WaitFor scans
 * that list forward from a cursor, so successive waits match lines in the order printed, while
 * Last searches everything collected. Dispose closes input and kills the process if it has not
 * exited within five seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

// A copy of the game, fed typed lines.
sealed class Copy : IDisposable {
    readonly Process _process;
    readonly List<string> _lines = new List<string>();
    /// <summary>
    /// Index just past the line WaitFor last returned, so a line already matched is never matched
    /// again.
    /// </summary>
    int _seen;

    public Copy(params string[] p_lines) {
        _process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true });
        // Runs on another thread, hence the lock; a null line is stored as an empty string.
        _process.OutputDataReceived += (sender, e) => {
            lock (_lines) {
                _lines.Add(e.Data ?? "");
            }
        };
        _process.BeginOutputReadLine();
        Type(p_lines);
    }

    public void Type(params string[] p_lines) {
        foreach (string line in p_lines) {
            _process.StandardInput.WriteLine(line);
        }
    }

    // The next line starting so, after the last one waited for.
    public string WaitFor(string p_text) {
        // Polls up to 1000 times with 20 ms pauses, about 20 seconds, before failing with all
        // output seen so far.
        for (int i = 0; i < 1000; i++) {
            lock (_lines) {
                int index = _lines.FindIndex(_seen, l => l.StartsWith(p_text));
                if (index >= 0) {
                    _seen = index + 1;
                    return _lines[index];
                }
            }
            Thread.Sleep(20);
        }
        throw new TimeoutException(p_text + " not printed in:\n" + string.Join("\n", _lines));
    }

    public string Last(Func<string, bool> p_match) {
        lock (_lines) {
            return _lines.LastOrDefault(p_match);
        }
    }

    public void Dispose() {
        _process.StandardInput.Close();
        if (!_process.WaitForExit(5000)) {
            _process.Kill();
        }
    }
}
