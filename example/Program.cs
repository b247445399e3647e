// The start: the gem table played from typed words, the host running its frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Program
{
    const float Frame = 1 / 60f;
    static readonly Dictionary<string, KeyCode> words = new Dictionary<string, KeyCode>
    {
        { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
    };

    public static void Main()
    {
        Game_Logic logic = GemTable.Build();
        Engine.Step(Frame);
        Print(logic);
        string word;
        while ((word = Console.ReadLine()) != null)
        {
            if (!words.TryGetValue(word.Trim(), out var key))
            {
                Console.WriteLine("words: " + string.Join(", ", words.Keys));
                continue;
            }
            Input.PressKey(key);
            Engine.Step(Frame);
            for (int i = 0; logic.bAction && i < 600; i++) Engine.Step(Frame);
            Print(logic);
            if (!Global.bGameOver) continue;
            // The desk resets itself once the portal has closed; run on until its two new gems are down.
            for (int i = 0; (Global.bGameOver || logic.bAction) && i < 600; i++) Engine.Step(Frame);
            Print(logic);
        }
    }

    // Each cell's gem bonus, "." where empty; row 0 is the far row, the one "up" slides to.
    static void Print(Game_Logic logic)
    {
        var board = new string[4, 4];
        foreach (var gem in UnityEngine.Object.FindObjectsOfType<Gem>())
        {
            int i = (int)Math.Round((gem.transform.position.x - logic.controllPoint.x) / logic.step);
            int j = (int)Math.Round((logic.controllPoint.z - gem.transform.position.z) / logic.step);
            if (i >= 0 && i < 4 && j >= 0 && j < 4) board[i, j] = gem.bonus.ToString();
        }
        for (int j = 0; j < 4; j++)
        {
            for (int i = 0; i < 4; i++) Console.Write((board[i, j] ?? ".").PadLeft(5));
            Console.WriteLine();
        }
        if (logic.Won) Console.WriteLine("won");
        if (Global.bGameOver) Console.WriteLine("game over");
        Console.WriteLine("best score: " + PlayerPrefs.GetInt("BestScore"));
    }
}
