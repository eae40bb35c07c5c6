// The start: does the game's part for the mod. It loads the mod from this folder into the stand-in for the game's
// client API, then reads one command a line and answers each in plain text; the end of input leaves the world.
using System.Globalization;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.Client;

const string Usage = "commands: player X Y Z | block CODE X Y Z [ATTRIBUTES-JSON] | entity CODE X Y Z | key ] | key ctrl+] | "
                     + "type KEY TEXT | click TEXT | pick KEY INDEX | wait MS | show | quit";

var dataPathAt = Array.IndexOf(args, "--dataPath");
if (dataPathAt >= 0 && dataPathAt + 1 < args.Length)
{
    GamePaths.DataPath = args[dataPathAt + 1];
}

var host = new ClientHost(AppContext.BaseDirectory);
Console.WriteLine($"Mod loaded, data in {GamePaths.DataPath}. {Usage}");

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }

    if (words[0] == "quit")
    {
        break;
    }

    try
    {
        Console.WriteLine(Run(words, line.Trim()));
    }
    catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException)
    {
        Console.WriteLine($"could not run \"{line.Trim()}\": {e.Message} ({Usage})");
    }
}

host.LeaveWorld();
Console.WriteLine("Left the world.");

string Run(string[] words, string text)
{
    // The rest of the line after the first n words, for codes, texts and JSON with spaces.
    string Rest(int n) => string.Join(' ', text.Split(' ', n + 1, StringSplitOptions.RemoveEmptyEntries)[n..]);
    int Int(int i) => int.Parse(words[i], CultureInfo.InvariantCulture);
    double Double(int i) => double.Parse(words[i], CultureInfo.InvariantCulture);

    var answer = words[0] switch
    {
        "player" => Do(() => host.MovePlayer(Double(1), Double(2), Double(3)), $"player at {words[1]} {words[2]} {words[3]}"),
        "block" => $"placed {host.PlaceBlock(words[1], Int(2), Int(3), Int(4), words.Length > 5 ? Rest(5) : null).Code} at {words[2]} {words[3]} {words[4]}",
        "entity" => $"spawned {words[1]} #{host.SpawnEntity(words[1], Double(2), Double(3), Double(4)).EntityId} at {words[2]} {words[3]} {words[4]}",
        "key" => host.PressKey(words[1]) ? $"pressed {words[1]}" : $"no hotkey for {words[1]}",
        "type" => host.Type(words[1], words.Length > 2 ? Rest(2) : "") ? $"typed into {words[1]}" : $"no input {words[1]} in the open dialogs",
        "click" => host.Click(Rest(1)) ? $"clicked [{Rest(1)}]" : $"no enabled button [{Rest(1)}] in the open dialogs",
        "pick" => host.Pick(words[1], Int(2)) ? $"picked entry {words[2]} of {words[1]}" : $"no dropdown {words[1]} with entry {words[2]}",
        "wait" => Do(() => host.Run(Int(1)), $"waited {words[1]} ms"),
        "show" => Show(),
        _ => $"unknown command \"{words[0]}\" ({Usage})"
    };

    // Each command is followed by one frame, so what it started on the main thread has run.
    host.Run(0);
    return answer;
}

string Do(Action action, string answer)
{
    action();
    return answer;
}

string Show()
{
    var lines = new List<string>();
    foreach (var dialog in host.Api.OpenedGuis)
    {
        lines.Add($"dialog {dialog.SingleComposer?.DialogName} ({dialog.ToggleKeyCombinationCode}):");
        lines.AddRange(dialog.SingleComposer?.Elements.Select(e => "  " + e.ToString().Replace("\n", "\n    ").TrimEnd()) ?? []);
    }

    if (lines.Count == 0)
    {
        lines.Add("no dialog open");
    }

    lines.Add($"last frame: {host.LastFrame.Count} draw calls");
    lines.AddRange(host.LastFrame.Select(c =>
        $"  {c.Kind} {c.What} at ({c.X:0.#}, {c.Y:0.#}, {c.Z:0.#}) colour #{string.Concat(c.Color.Select(v => ((int)Math.Round(v * 255)).ToString("x2")))}"));
    return string.Join(Environment.NewLine, lines);
}
