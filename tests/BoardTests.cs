/*
 * Drives a 4 by 4 gem board through whole engine frames and checks where gems end up, the score,
 * wins, game over and the portal's animator state. Start builds the board with GemTable.Build and
 * steps one frame. SetBoard then overwrites the private cells array in place, so it needs Start
 * first. Keys, touches and Leap hand frames are queued as input, and Press or Swipe step frames
 * until Game_Logic.bAction drops, which is how a move counts as finished. Timed cases use Run to
 * let seconds pass.
 */
using UnityEngine;
using Xunit;

public class BoardTests : SceneTest
{
    Game_Logic logic;

    /// <summary>
    /// Read by name through Field on every access rather than cached; cells are indexed [column,
    /// row].
    /// </summary>
    Game_Logic.Cell[,] Cells => Field<Game_Logic.Cell[,]>(logic, "cells");

    // Rows from row 0 (the far row) down, cells by gem bonus, "." where empty.
    void SetBoard(string rows)
    {
        // Example: "2 2 4 .|. . . ." splits on '|' into rows and on spaces into cells, so token i
        // of row j lands in Cells[i, j]; four rows of four tokens are expected.
        string[] r = rows.Split('|');
        for (int j = 0; j < 4; j++)
        {
            string[] c = r[j].Trim().Split(' ');
            for (int i = 0; i < 4; i++)
            {
                var cell = Cells[i, j];
                // Any gem already in the cell is destroyed first, so the test board replaces what
                // Start placed instead of adding to it.
                if (cell.obj != null) Object.Destroy(cell.obj);
                cell.obj = null;
                if (c[i] == ".") continue;
                // The token picks the prefab by name, e.g. "16" looks up "Gem16" among
                // logic.gemStones.
                var prefab = logic.gemStones.Find(g => g.name == "Gem" + c[i]);
                cell.obj = (GameObject)Object.Instantiate(prefab, cell.pos, Quaternion.identity);
            }
        }
        Engine.Step(Frame);
    }

    /// <summary>
    /// Gives the gem's bonus, or 0 for an empty cell.
    /// </summary>
    int At(int i, int j) => Cells[i, j].obj == null ? 0 : Cells[i, j].obj.GetComponent<Gem>().bonus;
    /// <summary>
    /// Counts every Gem in the scene, so gems outside the cells are included too.
    /// </summary>
    int Gems => Object.FindObjectsOfType<Gem>().Length;

    void Settle()
    {
        // Steps while a move is still running, capped at 600 frames so a move that never finishes
        // ends the loop instead of hanging the test.
        for (int n = 0; logic.bAction && n < 600; n++) Engine.Step(Frame);
    }

    void Press(KeyCode key)
    {
        // The key is queued before the frame that reads it; Settle then lets the move run out.
        Input.PressKey(key);
        Engine.Step(Frame);
        Settle();
    }

    void Start(int kinds = 6)
    {
        logic = GemTable.Build(kinds);
        Engine.Step(Frame);
    }

    [Fact]
    public void KeysSlideEveryGemAndEqualGemsMerge()
    {
        Start();
        // Start alone leaves two gems on the board and creates the EssenceScore preference.
        Assert.Equal(2, Gems);
        Assert.True(PlayerPrefs.HasKey("EssenceScore"));
        SetBoard("2 2 4 .|. . . .|. . . 8|. . . .");
        Press(KeyCode.LeftArrow);
        // Left: 2+2 merges into a 4 in column 0, the old 4 slides to column 1, and the 8 slides
        // from column 3 to column 0 of row 2.
        Assert.Equal(new[] { 4, 4, 8 }, new[] { At(0, 0), At(1, 0), At(0, 2) });
        // The score equals the merged gem, 2+2.
        Assert.Equal(4, Field<int>(logic, "score"));
        Assert.Equal(4, Gems);
        Press(KeyCode.Joystick1Button0);
        // Joystick button 0 moves everything toward row 3: column 0's 4 and 8 stack as 4 in row 2
        // and 8 in row 3, and column 1's 4 drops to row 3.
        Assert.Equal(new[] { 8, 4, 4 }, new[] { At(0, 3), At(0, 2), At(1, 3) });
    }

    [Fact]
    public void ALongDragMovesOnceXBeforeY()
    {
        Start();
        SetBoard(". . . .|. 2 . .|. . . .|. . . .");
        Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(500, 500) } };
        Engine.Step(Frame);
        // dx is 97 px, one past Screen.width / 20 = 96 at the default 1920, while dy is 300; the
        // gem still goes right to column 3 and not down, so the horizontal step is taken first and
        // the drag moves only once.
        Input.touches = new[] { new Touch { phase = TouchPhase.Moved, position = new Vector2(500 + Screen.width / 20 + 1, 800) } };
        Engine.Step(Frame);
        Settle();
        Assert.Equal(2, At(3, 1));
        // The one placed gem plus one added after the move.
        Assert.Equal(2, Gems);
        Engine.Step(Frame);
        Assert.False(logic.bAction);
        // An ended touch disarms: a later drag whose start was missed moves nothing.
        Input.touches = new[] { new Touch { phase = TouchPhase.Ended } };
        Engine.Step(Frame);
        Input.touches = new[] { new Touch { phase = TouchPhase.Moved, position = new Vector2(0, 800) } };
        Engine.Step(Frame);
        Assert.Equal(2, At(3, 1));
    }

    void Swipe(float dx, float radius = 60)
    {
        // Each frame pushes a hand at x = n * dx, e.g. 0, 5, 10 for dx 5, until the board starts a
        // move or 120 frames pass.
        for (int n = 0; n < 120 && !logic.bAction; n++)
        {
            // radius is the fifth Leap.Hand argument; the headset test shows 30 blocks a swipe
            // that 60 lets through.
            LeapInternal.Connection.Push(new Leap.Frame(new Leap.Hand(false, new Leap.Vector(n * dx, 0, 0), new Leap.Vector(0, -1, 0), new Leap.Vector(0, 0, -1), radius, 5)));
            Engine.Step(Frame);
        }
        // Pushes the connection's frames[0] once more, then lets the move finish and half a second
        // pass before any next swipe.
        LeapInternal.Connection.Push(LeapInternal.Connection.frames[0]);
        Settle();
        Run(0.5f);
    }

    void LeapStart(bool headset, string board)
    {
        // Set before Start so it is already in place when the board is built and its first frame
        // runs.
        OVRManager.display.isPresent = headset;
        Start();
        logic.lm_Controller._trackSwipe = logic.lm_Controller._trackClose = true;
        SetBoard(board);
    }

    [Fact]
    public void ALeapSwipeMovesTheGems()
    {
        LeapStart(false, ". . . .|2 . . .|. . . .|. . . .");
        Swipe(5);
        // Without a headset a rising-x swipe moves the gem from column 0 to column 3.
        Assert.Equal(2, At(3, 1));
    }

    [Fact]
    public void OnAHeadsetSwipesAreMirroredAndAClosedHandBlocks()
    {
        LeapStart(true, ". . . .|. . . 2|. . . .|. . . .");
        Swipe(5);
        // On a headset the same swipe moves the gem from column 3 to column 0.
        Assert.Equal(2, At(0, 1));
        // With radius 30 the gem stays, and the count still at two shows no move and no added gem.
        Swipe(5, 30);
        Assert.Equal(2, At(0, 1));
        Assert.Equal(2, Gems);
    }

    [Fact]
    public void FourTargetsLockAndWin()
    {
        Start();
        // Four 16 gems are already placed; the down move only drops column 0's 2 and 4 to rows 1
        // and 2 and column 2's 4 to row 2, leaving the 16s where they are.
        SetBoard("2 . . .|4 2 4 2|. 16 . 16|16 8 16 8");
        Press(KeyCode.DownArrow);
        Assert.True(logic.Won);
        // One Locker for each 16 gem.
        Assert.Equal(4, Count("Locker(Clone)"));
        Assert.Equal("PortalOpen_04", logic.portal.GetComponent<Animator>().state);
        Assert.All(logic.hintGems, h => Assert.Equal(1, h.GetComponent<Renderer>().material.color.r));
        Assert.Null(GameObject.Find("Stones"));
    }

    [Fact]
    public void ALockedGemStaysAndPlaysTheFirstPortalStage()
    {
        Start();
        SetBoard(". 2 . .|. . . .|. . . .|16 . . .");
        Press(KeyCode.LeftArrow);
        // One locked 16 gem gives the first portal stage, where four gave PortalOpen_04.
        Assert.Equal("PortalOpen_01", logic.portal.GetComponent<Animator>().state);
        Assert.Equal(1, logic.hintGems[0].GetComponent<Renderer>().material.color.r);
        Assert.NotNull(GameObject.Find("Stones"));
        // The locked 16 stays in column 0, row 3 through an up move.
        Press(KeyCode.UpArrow);
        Assert.Equal(16, At(0, 3));
        Assert.False(logic.Won);
    }

    [Fact]
    public void TheLevelsMaxGemWins()
    {
        Start();
        // Level settings are changed after Start but before the move, so the win check sees them.
        logic.levels[0].bGemsGroupEnabled = false;
        logic.levels[0].maxGemNum = 3;
        SetBoard("4 4 . .|. . . .|. . . .|. . . .");
        Press(KeyCode.LeftArrow);
        Assert.True(logic.Won);
    }

    [Fact]
    public void TheTopGemWinsAndIsShownOnScreen()
    {
        // With three gem kinds, merging two 4s wins.
        Start(3);
        SetBoard("4 4 . .|. . . .|. . . .|. . . .");
        Press(KeyCode.LeftArrow);
        Assert.True(logic.Won);
        // The merged gem stays in cell (0, 0) after the left move; held here to follow it while it
        // is shown.
        var top = Cells[0, 0].obj;
        Run(3);
        Assert.Equal(-2, top.transform.position.z, 3);
        Assert.Equal(-0.75f, top.transform.position.y, 3);
        Assert.Equal(2, top.transform.localScale.x, 3);
        // The best score becomes the winning gem's value, 8.
        Assert.Equal(8, PlayerPrefs.GetInt("BestScore"));
    }

    [Fact]
    public void TwoTopGemsMergedWinAndClearTheBoard()
    {
        Start(3);
        SetBoard("8 8 . .|2 . . .|. . . .|. . . .");
        Press(KeyCode.LeftArrow);
        // 8+8 with three kinds; a tenth of a second is enough for every gem to be cleared.
        Run(0.1f);
        Assert.True(logic.Won);
        Assert.Equal(0, Gems);
        Assert.Equal(16, PlayerPrefs.GetInt("BestScore"));
    }

    [Fact]
    public void TheTimerOfATimedLevelEndsTheGame()
    {
        // Built without Start's extra frame, so the timer settings are in place before any frame
        // runs.
        logic = GemTable.Build();
        logic.levels[0].bTimeEnabled = true;
        logic.levels[0].gameTime = 1;
        // 1.1 s passes the one-second game time.
        Run(1.1f);
        Assert.True(Global.bGameOver);
        // After game over a key press starts no move.
        Press(KeyCode.LeftArrow);
        Assert.False(logic.bAction);
    }

    [Fact]
    public void AFullBlockedBoardEndsTheGameAndTheDeskIsReset()
    {
        Start();
        SetBoard("2 4 2 4|4 2 4 2|8 4 2 4|8 16 2 .");
        // Row 3 slides right, leaving only (0, 3) open; the board then counts as blocked and the
        // game ends.
        Press(KeyCode.RightArrow);
        Assert.True(Global.bGameOver);
        Assert.Equal("PortalClose_01", logic.portal.GetComponent<Animator>().state);
        // The single 16 gem is locked even as the game ends.
        Assert.Equal(1, Count("Locker(Clone)"));
        // Within 4.4 s the desk is reset: no game over, no lockers, hint gems back to red 0 and
        // the portal idle.
        Run(4.4f);
        Assert.False(Global.bGameOver);
        Assert.Equal(0, Count("Locker(Clone)"));
        Assert.Equal(0, logic.hintGems[1].GetComponent<Renderer>().material.color.r);
        Assert.Equal("Idle", logic.portal.GetComponent<Animator>().state);
        Run(0.6f);
        // Another 0.6 s and the board holds the same two gems a fresh Start gives.
        Assert.Equal(2, Gems);
    }

    [Fact]
    public void ShowGameOverShowsTheHighestGemAndKeepsAHigherBestScore()
    {
        Start();
        SetBoard("2 4 2 4|4 2 4 2|2 32 2 4|4 2 4 .");
        // A stored best above the board's highest gem, 32, which must survive ShowGameOver.
        PlayerPrefs.SetInt("BestScore", 100);
        logic.ShowGameOver();
        Run(3);
        Assert.True(Global.bGameOver);
        // After 3 s the highest gem, at cell (1, 2), sits at z -2 as a winning gem does.
        Assert.Equal(-2, Cells[1, 2].obj.transform.position.z, 3);
        Assert.Equal(100, PlayerPrefs.GetInt("BestScore"));
    }

    [Fact]
    public void GemSpawnsOnItsCurvesBobsAboveTheTableAndLocks()
    {
        Start();
        var gem = ((GameObject)Object.Instantiate(logic.gemStones[0], Vector3.zero, Quaternion.identity)).GetComponent<Gem>();
        gem.SimpleRotation = true;
        // At 0.15 s the scale is about 0.5 and the Animator is still off; by 0.45 s it plays Idle.
        gem.Spawn();
        Run(0.15f);
        Assert.Equal(0.5f, gem.transform.localScale.x, 1);
        Assert.False(gem.GetComponent<Animator>().enabled);
        Run(0.3f);
        Assert.Equal("Idle", gem.GetComponent<Animator>().state);
        // 300 frames of bobbing never take the gem below y 0.
        for (int n = 0; n < 300; n++)
        {
            Engine.Step(Frame);
            Assert.True(gem.transform.position.y >= 0);
        }
        // ScaleGem plays Scale; 0.6 s later the Animator is back in Idle.
        gem.ScaleGem();
        Assert.Equal("Scale", gem.GetComponent<Animator>().state);
        gem.ShowMergeParticle();
        gem.PlayMergeSound();
        Assert.True(gem.transform.FindChild("P_JemMatch").gameObject.activeSelf);
        Assert.True(gem.GetComponent<AudioSource>().isPlaying);
        Run(0.6f);
        Assert.Equal("Idle", gem.GetComponent<Animator>().state);
        // Lock adds a Locker object and DestroyLock removes it, each seen one frame later.
        gem.Lock();
        Engine.Step(Frame);
        Assert.Equal(1, Count("Locker(Clone)"));
        gem.DestroyLock();
        Engine.Step(Frame);
        Assert.Equal(0, Count("Locker(Clone)"));
    }
}
