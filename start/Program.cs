// The start: builds the scene (art as blank placeholders), runs the frames, turns typed lines into clicks.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Maps a command word to its button; each join button is keyed with its number, as "join 1".
    /// </summary>
    static Dictionary<string, Button> _buttons = new Dictionary<string, Button>();
    static InputField _nameField;

    /// <summary>
    /// Frames run about every 30 ms while a background task waits for a typed line, so the game
    /// keeps moving between commands; each finished line is acted on and a new read is started.
    /// </summary>
    public static void Main() {
        Engine.Load(Build);
        Console.WriteLine("Commands: name <your name>, create, refresh, join <n>, room <n>, go, disconnect, quit");
        Task<string> line = Task.Run(Console.ReadLine);
        while (true) {
            Engine.Frame();
            Thread.Sleep(30);
            // End of input gives a null line, which counts as quit.
            if (line.IsCompleted && (line.Result ?? "quit").Trim() == "quit") {
                break;
            } else if (line.IsCompleted) {
                Type(line.Result);
                line = Task.Run(Console.ReadLine);
            }
        }
        // Leaving the loop disconnects, which also drops this copy's master-server entry.
        Network.Disconnect(200);
    }

    // A click on the room or button named, if on screen.
    public static void Type(string p_line) {
        // The added space makes Split give two parts even for one word: "go" becomes "go" and "",
        // and "room 3" becomes "room" and "3 ", trimmed to "3".
        string[] words = (p_line.Trim() + " ").Split(' ', 2);
        string argument = words[1].Trim();
        // A room is found only for the word room with a matching id on an active room; other
        // commands leave it null.
        RoomLayout room = GameSystem.AllRooms().Find(r => words[0] == "room" && r.m_id.ToString() == argument && r.gameObject.activeInHierarchy);
        // The name command then falls through to a click on the name button, so the field is
        // filled before that click.
        if (words[0] == "name") {
            _nameField.text = argument;
        }
        if (room != null) {
            Engine.Send(room, "OnMouseDown");
        } else if (_buttons.TryGetValue(words[0] == "join" ? p_line.Trim() : words[0], out Button button) && button.gameObject.activeInHierarchy && button.interactable) {
            Engine.Run(button.onClick);
        } else {
            Console.WriteLine("Nothing on screen for: " + p_line);
        }
    }

    /// <summary>
    /// Panels start hidden and buttons with no parent start shown, except go, which starts hidden
    /// and disabled.
    /// </summary>
    public static void Build() {
        GameObject systems = new GameObject("Systems");
        // Load resets the scene view count and this is the first NetworkView made, so its viewID
        // is 1; the player template's view below gets 2.
        systems.AddComponent<NetworkView>();
        systems.AddComponent<AudioSource>();
        systems.AddComponent<AudioSystem>();
        NetworkSystem network = systems.AddComponent<NetworkSystem>();
        GameSystem game = systems.AddComponent<GameSystem>();
        network.m_playerCountNeed = 3;
        game.m_networkSystem = network;
        game.m_timeTotal = 300;

        network.m_titleScreen = Panel("Title screen", null);
        network.m_enterName = Panel("Name screen", null);
        _nameField = network.m_userNameField = Add<InputField>("Name field", network.m_enterName);
        AddButton("name", network.m_enterName, network.SetUserName);
        network.m_menuConnect = Panel("Connect menu", null);
        for (int i = 0; i < 3; i++) {
            // A fresh copy per pass, so each button joins its own host; capturing i would give
            // every button 3.
            int index = i;
            Add<Text>("Host " + i, AddButton("join " + i, network.m_menuConnect, () => network.JoinServer(index)).gameObject);
        }
        AddButton("create", network.m_menuConnect, network.Create);
        AddButton("refresh", network.m_menuConnect, network.Refresh);
        network.m_menuWait = Panel("Wait menu", null);
        network.m_status = Add<Text>("Status", null);
        AddButton("disconnect", null, network.Disconnect);
        game.m_buttonGo = AddButton("go", null, network.Go);
        game.m_buttonGo.interactable = false;
        game.m_buttonGo.gameObject.SetActive(false);
        game.m_tuto = new GameObject("Tutorial");
        game.m_objectiveMaster = Panel("Guardian objective", null);
        game.m_objectiveText = Add<Text>("Objective", game.m_objectiveMaster);
        game.m_timeLabel = Add<Text>("Time", null);
        game.m_survivalWin = Panel("Survival win screen", null);
        game.m_survivalLose = Panel("Survival lose screen", null);
        game.m_guardianWin = Panel("Guardian win screen", null);
        game.m_guardianLose = Panel("Guardian lose screen", null);

        GameObject camera = new GameObject("Main camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        Add<Animator>("Hurt effect", camera);

        network.m_map = Panel("Map", null);
        game.m_playersDisplay = Add<PlayersDisplay>("Players", network.m_map);
        game.m_playersDisplay.m_rootList = game.m_playersDisplay.transform;
        GameObject cell = new GameObject("Player cell");
        PlayerDisplay display = cell.AddComponent<PlayerDisplay>();
        display.m_icon = Add<Image>("Icon", cell);
        display.m_alive = new Sprite { name = "alive" };
        display.m_half = new Sprite { name = "half" };
        display.m_dead = new Sprite { name = "dead" };
        // Taking the cell and its icon out of the live scene keeps them from getting frame
        // messages or Awake from Load.
        game.m_playersDisplay.m_cellPlayer = Engine.Prefab(cell);

        GameObject player = new GameObject("Player");
        player.AddComponent<NavMeshAgent>();
        player.AddComponent<NetworkView>();
        PlayerMove move = player.AddComponent<PlayerMove>();
        move.m_animator = player.AddComponent<Animator>();
        move.m_audioHurt = new AudioClip { name = "hurt" };
        // Both systems share the one player template, which likewise leaves the live scene.
        network.m_playerPrefab = game.m_playerPrefab = Engine.Prefab(player);

        // Rooms 0 1 2 over 3 4 5, each joined to the rooms beside it; survivors start in 0 and 2, 4 is the exit.
        List<RoomLayout> rooms = new List<RoomLayout>();
        for (int i = 0; i < 6; i++) {
            RoomLayout room = Add<RoomLayout>("Room " + i, network.m_map);
            room.m_id = i;
            room.m_type = i == 4 ? RoomType.Exit : RoomType.Room;
            // Shape follows the column: room 4 is column 1, so Big, and room 5 is column 2, so
            // Rect, placed at (8, 0, 4).
            room.m_shape = (RoomLayout.Shape)(i % 3);
            room.transform.position = new Vector3(i % 3 * 4, 0, i / 3 * 4);
            room.m_focus = Panel("Room " + i + " marker", room.gameObject).AddComponent<Image>();
            room.m_selector = Panel("Room " + i + " reachable", room.gameObject);
            rooms.Add(room);
        }
        foreach (RoomLayout room in rooms) {
            // Grid distance of exactly one: room 4 at column 1, row 1 gets rooms 1, 3 and 5.
            room.m_neighbours = rooms.FindAll(r => Math.Abs(r.m_id % 3 - room.m_id % 3) + Math.Abs(r.m_id / 3 - room.m_id / 3) == 1);
        }
        network.m_startPos = game.m_startPos = new List<RoomLayout> { rooms[0], rooms[2] };
    }

    static GameObject Panel(string p_name, GameObject p_parent) {
        // Every object already has a Transform, so Add returns that one and the panel is a bare
        // hidden object.
        GameObject panel = Add<Transform>(p_name, p_parent).gameObject;
        panel.SetActive(false);
        return panel;
    }

    static Button AddButton(string p_command, GameObject p_parent, Action p_onClick) {
        // A second button with the same command would replace the first in the lookup.
        Button button = _buttons[p_command] = Add<Button>(p_command, p_parent);
        button.onClick = p_onClick;
        return button;
    }

    static T Add<T>(string p_name, GameObject p_parent) where T : Component, new() {
        GameObject gameObject = new GameObject(p_name);
        if (p_parent != null) {
            gameObject.transform.SetParent(p_parent.transform, false);
        }
        // Looking first avoids a second Transform, since every GameObject is made with one.
        return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }
}
