// The start: loads the game's scene and plays it from typed commands, doing the host's part (frames, keys,
// pointer clicks, and a text picture of the screen). With --edit it does the editor's part for the tile scripts.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    private static int frames;

    public static void Main(string[] args)
    {
        int seed = Array.IndexOf(args, "--seed");
        if (seed >= 0) UnityEngine.Random.InitState(int.Parse(args[seed + 1]));
        if (args.Contains("--edit"))
        {
            Edit();
            return;
        }
        GameScene.Build();
        Hold("-", 1);
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            if (words[0] == "click") Click(words[1]);
            else Hold(words[0], words.Length > 1 ? int.Parse(words[1]) : 1);
            Console.WriteLine(Screen());
        }
    }

    // Holds the keys (names joined by +, or - for none) for a number of frames, then lets them go.
    public static void Hold(string keys, int count)
    {
        string[] names = keys == "-" ? new string[0] : keys.Split('+');
        foreach (string key in names) Keyboard.Press(key);
        for (int i = 0; i < count; i++, frames++) Host.Frame();
        foreach (string key in names) Keyboard.Release(key);
    }

    // Clicks a button as a pointer would: nothing happens where it or its canvas group is not interactable.
    public static void Click(string name)
    {
        Button button = GameScene.Root.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == name);
        CanvasGroup group = button?.GetComponentInParent<CanvasGroup>();
        if (button != null && button.interactable && group.interactable && group.blocksRaycasts) button.onClick.Invoke();
    }

    public static string Screen()
    {
        PlayerControl player = GameManager.Instance.player;
        StringBuilder screen = new StringBuilder();
        screen.AppendLine($"frame {frames}  player {(Vector2)player.transform.position}  health {player.Health}/{player.MaxHealth}");
        foreach (CanvasGroup group in GameScene.Root.GetComponentsInChildren<CanvasGroup>().Where(g => g.alpha > 0))
        {
            string texts = string.Join(" | ", group.GetComponentsInChildren<Text>().Select(t => t.text.Replace("\n", " / ")));
            string buttons = string.Join(" ", group.GetComponentsInChildren<Button>().Select(b => $"[{b.name}{(b.interactable ? "" : " off")}]"));
            screen.AppendLine($"{group.name}: {texts}  {buttons}");
        }
        // The camera's view, 20 by 12 units, one character a unit.
        Vector3 eye = GameCamera.Instance.transform.position;
        char[,] view = new char[12, 20];
        for (int r = 0; r < 12; r++) for (int c = 0; c < 20; c++) view[r, c] = '.';
        GameObject tiles = UnityEngine.Object.FindObjectOfType<WorldChunk>()?.transform.parent.gameObject;
        foreach (GameObject holder in new[] { tiles, GameManager.Instance.EntityContainer, GameScene.Root })
        {
            foreach (SpriteRenderer sprite in holder != null ? holder.GetComponentsInChildren<SpriteRenderer>() : new SpriteRenderer[0])
            {
                Vector3 p = sprite.transform.position;
                int r = Mathf.RoundToInt(eye.y - p.y) + 6, c = Mathf.RoundToInt(p.x - eye.x) + 10;
                if (r >= 0 && r < 12 && c >= 0 && c < 20 && sprite.name.Length > 0) view[r, c] = sprite.name[0];
            }
        }
        for (int r = 0; r < 12; r++)
        {
            for (int c = 0; c < 20; c++) screen.Append(view[r, c]);
            screen.AppendLine();
        }
        return screen.ToString();
    }

    // The editor: each line "TYPE X Y" places a tile with a TileSnapper under a chunk, then one editor frame.
    private static void Edit()
    {
        Application.isPlaying = false;
        GameObject library = GameScene.Make("TileLibrary", null);
        TileLibrary tiles = library.AddComponent<TileLibrary>();
        tiles.wallSprite = GameScene.Art<Sprite>("wall");
        tiles.sandSprite = GameScene.Art<Sprite>("sand");
        tiles.stoneSprite = GameScene.Art<Sprite>("stone");
        tiles.stoneDamagedSprite = GameScene.Art<Sprite>("stone damaged");
        GameObject chunk = GameScene.Make("Chunk", null);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 3) continue;
            Tile.TileType type = Enum.Parse<Tile.TileType>(words[0], true);
            GameScene.PlaceTile(chunk.transform, type, float.Parse(words[1]), float.Parse(words[2]));
            Host.Frame();
            foreach (Tile tile in chunk.GetComponentsInChildren<Tile>())
                Console.WriteLine($"{tile.tileType} sprite {tile.GetComponent<SpriteRenderer>().sprite?.name ?? "none"} at {(Vector2)tile.transform.position}");
        }
    }
}
