// The example host: does the host's part and no more. It builds a small world through the
// stand-ins, loads WardlinkPlugin as the mod loader would, then runs one frame of a tenth of a second
// for each line of standard input: a key name (Mouse0 and Mouse1 for the buttons), "scroll N", or an
// empty line for no input. After each frame it prints the labels the overlay drew.
using System;
using System.Globalization;
using BepInEx.Bootstrap;
using StonewardsWardlink;
using StonewardsWardlink.Examples;
using UnityEngine;

DemoWorld.Build();
Chainloader.Load(typeof(WardlinkPlugin));

var frame = 0;
string? line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.StartsWith("scroll ", StringComparison.OrdinalIgnoreCase))
        Input.mouseScrollDelta = new Vector2(0f, float.Parse(line[7..], CultureInfo.InvariantCulture));
    else if (Enum.TryParse<KeyCode>(line, true, out var key))
        Input.Press(key);
    else if (line.Length > 0)
        Console.WriteLine($"unknown key: {line}");

    EngineLoop.RunFrame(0.1f);
    Console.WriteLine($"-- frame {++frame} [{line}]");
    foreach (var label in GUI.Labels)
        Console.WriteLine("   " + label.text);
}
