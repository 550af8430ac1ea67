/*
 * Two standalone checks: the clipboard property returns the string just written, and
 * XMLParser.Parse maps every element of one line to a key, in the order they appear, with its text
 * as value. The empty UPDATE element maps to "".
 */
using UnityEngine;

public class ScriptTests {
    [Fact]
    public void ClipboardHelperWritesAndReadsTheCopyBuffer() {
        ClipboardHelper.clipBoard = "EG -> 2";
        Assert.Equal("EG -> 2", ClipboardHelper.clipBoard);
    }

    [Fact]
    public void ParseTurnsEachElementOfALineIntoAKey() {
        using var sim = new Sim();
        var d = sim.Find<XMLParser>("TCPClient").Parse("<SERVER><UPDATE/><TIMESTAMP_MS>1500</TIMESTAMP_MS><HEIGHT_0>0.5</HEIGHT_0></SERVER>");
        Assert.Equal(new[] { "SERVER", "UPDATE", "TIMESTAMP_MS", "HEIGHT_0" }, d.Keys);
        Assert.Equal("", d["UPDATE"]);
        Assert.Equal("1500", d["TIMESTAMP_MS"]);
        Assert.Equal("0.5", d["HEIGHT_0"]);
    }
}
