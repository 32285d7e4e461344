/*
 * Runs the host on the example model with scripted standard input: the example plan succeeds and
 * creates 49 bars, the truncated JSON file fails to parse, and the end of input cancels. Standard
 * output is captured for the asserts and restored afterwards.
 */
using System;
using System.IO;
using Xunit;

public class CommandTests
{
    [Fact]
    public void TheHostRunsTheCommandOnTheExampleUntilCancelled()
    {
        string bad = Path.GetTempFileName();
        File.WriteAllText(bad, "{\"columns\": [");
        var output = new StringWriter();
        Console.SetIn(new StringReader("../../../../examples/plan.json\n" + bad + "\n"));
        Console.SetOut(output);
        RevitHost.Main(new[] { "../../../../examples/model.txt" });
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

        string text = output.ToString();
        Assert.Contains("Varillas creadas: 49 ·", text);
        Assert.Contains("Resultado: Succeeded\nResultado: Failed · No se pudo leer el plan: ", text);
        Assert.Contains("\nResultado: Cancelled\n", text);
        Assert.Contains("\nSelección: gen-1\n", text);
    }
}
