/*
 * Runs a 4x4 gem-merging board: Start lays out the cell grid and spawns two gems, and Update turns
 * one swipe, touch drag or key into a Move call when no gem is animating. Each Move method updates
 * the cell references at once and starts move or merge coroutines that animate the objects
 * afterwards. countMoved counts the running coroutines; when it drops back to zero, the bMerged
 * flags are cleared and Spawn adds one gem. Spawn then runs CheckGameStats, which applies the
 * current level's win rules, locks gems that match the level's target pattern, and on a board with
 * no moves ends the round and schedules ResetDesk. Scores are stored in PlayerPrefs.
 */
using UnityEngine;
using Leap;
using System.Collections;
using System.Collections.Generic;

public class Game_Logic : MonoBehaviour
{
    /// <summary>
    /// Entries 0 to 3 are tied to cells (0,3), (2,3), (1,2) and (3,2) in CheckGameStats; ResetDesk
    /// resets the colour of every entry.
    /// </summary>
    public List<GameObject> hintGems; //lock gems to emit particles
    public LeapMotionVR_MNG lm_Controller;
	
	/// <summary>
	/// Index into levels; the chosen level supplies the timer, the top-gem goal and the target
	/// pattern.
	/// </summary>
	public int levelNum;
	public GameObject portal;
    public bool ClearPlayerRepInfo;
    public AudioSource gemMoveAudio;
    /// <summary>
    /// Move and merge clips are picked from this list at random, so it needs at least one clip
    /// before any move.
    /// </summary>
    public List<AudioClip> gemMoves = new List<AudioClip>();
	/// <summary>
	/// Ordered tiers: two gems with the tag of entry i merge into entry i+1, and two gems of the
	/// last entry merge into nothing, which wins the game.
	/// </summary>
	public List<GameObject> gemStones = new List<GameObject>();
	public float moveSpeed = 15;
	/// <summary>
	/// World position of cell (0,0); i adds step to x and j subtracts step from z, so with the
	/// defaults cell (3,3) sits at (0.75, 0, -0.75).
	/// </summary>
	public Vector3 controllPoint = new Vector3(-0.75f, 0, 0.75f);
	public float step = 0.5f;

	/// <summary>
	/// x is the gemStones index normally spawned, y the index spawned with a 1 in 15 chance.
	/// </summary>
	public Vector2 gemLevel = new Vector2(0, 1);
	public List<Level_Editor> levels = new List<Level_Editor>();

	/// <summary>
	/// Set by the move and merge coroutines and by ResetDesk; cleared by Reset and FirstSpawn.
	/// </summary>
	[HideInInspector] public bool bAction = false; 
	/// <summary>
	/// Indexed [i, j]: i runs along +x, j along -z.
	/// </summary>
	private Cell[,] cells = new Cell[4, 4];
	private bool bClicked = false, bWon = false, bPause = false, bContinue = false;
    private bool bUndo = false, bRemoveGem = false, bAddGem = false;
	/// <summary>
	/// countMoved is the number of move and merge coroutines still running, and input is read only
	/// while it is zero; lockCount is the number of target cells locked this round and selects the
	/// portal animation.
	/// </summary>
	private int countMoved = 0, score = 0, EssenceScore = 0, lockCount = 0;
    private float gameTime =0;
    private Vector3 touchPos;
    /// <summary>
    /// Highest-bonus gem created by merges since the last CheckGameStats, which reads it and then
    /// clears it.
    /// </summary>
    private Gem highestMergedGem;
	/// <summary>
	/// Set once by StartMerge, when it is still null, to the first cell that receives a top-tier
	/// gem; read by Firework.
	/// </summary>
	private Cell cellVictory = null;

    private Leap.Controller controller;

    #region Accessors
    public bool Won
	{
		get{ return bWon; }
		set{ bWon = value; }
	}
	
	
	public bool Pause
	{
		get{ return bPause; }
		set{ bPause = value; }
	}
	
	
	public bool Continue
	{
		get{ return bContinue; }
		set{ bContinue = value; }
	}
	#endregion
	
	void Start()
	{
        if (ClearPlayerRepInfo)
        {
            PlayerPrefs.DeleteAll();
        }
        Application.targetFrameRate = 60;
		// Runs before any of the level's settings are read below.
		levels[levelNum].InitVariables ();
		
		// On first launch EssenceScore is stored as 0; otherwise the stored value is loaded and
		// written back on game over or win.
		if(!PlayerPrefs.HasKey("EssenceScore"))
		{
			PlayerPrefs.SetInt("EssenceScore", 0);
		}
		else
		{
			EssenceScore = PlayerPrefs.GetInt("EssenceScore");
		}
			
		// The grid must exist before FirstSpawn, because Spawn reads each cell's obj and pos.
		for(int i=0; i<4; i++)
		{
			for(int j=0; j<4; j++)
			{
				Vector3 pos = controllPoint;
				pos.x += i*step;
				pos.z -= j*step;
				Cell nc = new Cell();
				nc.pos = pos;
				cells[i, j] = nc;
			}
		}

		// Starting paused leaves the board empty; FirstSpawn is public so that it can be called
		// later.
		if(!bPause)
			FirstSpawn();
        if (levels[levelNum].bTimeEnabled)
        {
            gameTime = levels[levelNum].gameTime;
        }
    }

	void Update()
	{
		// While any of these flags is set, Update does nothing, including the timer countdown.
		if(bUndo || bRemoveGem || bAddGem)
			return;

        if (levels[levelNum].bTimeEnabled)
        {
            // Once the countdown reaches zero, game over is set again on every frame.
            if (gameTime <= 0)
            {
                Global.bGameOver = true;
            }
            else
            {
                gameTime -= Time.deltaTime;
            }
        }
        if (Global.bGameOver || bWon)
        {
            // Stops this object's own AudioSource on every frame after a game over or win, and no
            // input is read.
            if (GetComponent<AudioSource>().isPlaying)
                GetComponent<AudioSource>().Stop();
            return;
        }
		// Input is read only in table mode, while no gem is animating and the game is not paused,
		// so each move must finish before the next one starts.
		if(Global.bTableGame && countMoved == 0 && !bPause)
		{
            if (!CanMove()) //если есть гемы с запретом на перемещение, не даем двигаться
                return;
            
            if (lm_Controller != null)
            {
                // A closed-hand gesture blocks every swipe on this frame.
                if (lm_Controller.GetDetectedGesture() == LeapMotionVR_MNG.CustomGestures.TYPE_CLOSE)
                {
                    return;
                }

                // With the headset connected and table mode not forced, horizontal swipes are
                // mirrored: a right swipe calls MoveLeft. Otherwise they map directly.
                if (Global.player.GetComponent<PlayerController>().lm_Controller._isRiftConnected &&
                    !Global.player.GetComponent<PlayerController>().lm_Controller._forceTableLeapVR)
                {
                    if (lm_Controller.GetDetectedSwipe() == LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_RIGHT)
                    {
                        MoveLeft();
                        return;
                    }
                    if (lm_Controller.GetDetectedSwipe() == LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_LEFT)
                    {
                        MoveRight();
                        return;
                    }
                }
                else
                {
                    if (lm_Controller.GetDetectedSwipe() == LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_LEFT)
                    {
                        MoveLeft();
                        return;
                    }
                    if (lm_Controller.GetDetectedSwipe() == LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_RIGHT)
                    {
                        MoveRight();
                        return;
                    }
                }
                // Vertical swipes map the same way in both modes.
                if (lm_Controller.GetDetectedSwipe() == LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_UP)
                {
                    MoveUp();
                    return;
                }
                if (lm_Controller.GetDetectedSwipe() == LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_DOWN)
                {
                    MoveDown();
                    return;
                }
            }
            //Swipe device
            if (Input.touchCount>0)
            {
                Touch touch = Input.touches[0];
                // A touch arms bClicked. TouchHasMoved disarms it after one move, so a single drag
                // gives at most one move; the touch's end disarms it too.
                if (touch.phase == TouchPhase.Began)
				{
					bClicked = true;
					touchPos = Input.touches[0].position;
				}
				if(touch.phase == TouchPhase.Moved)
					TouchHasMoved();
				if(touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
					bClicked = false;
			}
			//Keys
			if(Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.Joystick1Button3))
			{
                if (CanMove())
                    MoveUp();
			}
			else if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Joystick1Button0))
			{ 
                if (CanMove())
                    MoveDown();
			}
			else if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Joystick1Button1))
			{
                if (CanMove())
                    MoveRight();
			}
			else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Joystick1Button2))
			{
                if (CanMove())
                    MoveLeft();
			}
		}
	}
	
	
	public void FirstSpawn()
	{
		// Each Spawn runs CheckGameStats, so the win rules are checked after each of the two gems
		// is placed.
		Spawn();
		Spawn();
		bAction = false;
	}
	
	/// <summary>
	/// Returns false as soon as any gem on the board reports that it cannot move, which blocks
	/// every input path.
	/// </summary>
	bool CanMove()
	{
		for(int j=0; j<4; j++)
		{
			for(int i=0; i<4; i++)
			{
				if (cells[i, j].obj!= null)
				{
					if(!cells[i, j].obj.GetComponent<Gem>().CanMove())
					{
                        return false;
                    }
				}
			}
		}
        return true;
	}

	/// <summary>
	/// The threshold is Screen.width / 20 pixels on both axes, in integer division: a screen 1920
	/// wide needs a 96-pixel drag. Horizontal drags are checked first, so a drag of 100 right and
	/// 200 up moves right. Screen y grows upwards, so dragging up calls MoveUp.
	/// </summary>
	void TouchHasMoved()
	{
		if(bClicked && countMoved == 0)
		{
            if (!CanMove())
                return;
			Vector3 pos = Input.touches[0].position;
			if(touchPos.x - pos.x < -Screen.width / 20)
			{
				bClicked = false;
				MoveRight();
			}
			else if(touchPos.x - pos.x > Screen.width / 20)
			{
				bClicked = false;
				MoveLeft();
			}
			else if(touchPos.y - pos.y < -Screen.width / 20)
			{
				bClicked = false;
				MoveUp();
			}
			else if(touchPos.y - pos.y > Screen.width / 20)
			{
				bClicked = false;
				MoveDown();
			}
		}
	}
	
	/// <summary>
	/// Moves toward j = 0. Cells are scanned from j = 0 outwards, so gems nearer the edge settle
	/// first, and later gems see the cell references already updated. Each unlocked gem walks
	/// toward the edge until it meets an occupied cell: it merges if that gem has the same tag and
	/// is neither merged nor locked, otherwise it stops next to it. With no gem in the way it
	/// slides to the edge.
	/// </summary>
	void MoveUp()
	{
		for(int i=0; i<4; i++)
		{
			for(int j=0; j<4; j++)
			{
				if(cells[i, j].obj != null && !cells[i,j].bLocked)
				{
					int nextJ = j;
					bool bMove = false;
					while(nextJ != 0)
					{
						nextJ--;
						if (cells[i, nextJ].obj != null)
						{
							// bMerged stops a cell from merging twice in one move. A column of
							// A,A,A,A: the gem at j=1 merges into j=0, making B; the gem at j=2
							// stops at j=1 because B differs; the gem at j=3 merges into j=1. The
							// result is B,B.
							if(cells[i, j].obj.tag == cells[i, nextJ].obj.tag && !cells[i, nextJ].bMerged && !cells[i, nextJ].bLocked)
							{
								StartMerge(cells[i, j], cells[i, nextJ]);
							}
							else if(nextJ+1 != j)
							{
								StartMove(cells[i, j], cells[i, nextJ+1]);
							}
							bMove = true;
							break;
						}
					}
					
					// A gem that met no other gem ends at the edge, and moves only if it was not
					// already there.
					if(!bMove)
					{
						if(nextJ != j)
							StartMove(cells[i, j], cells[i, nextJ]);
					}
				}
			}
		}


	}
	/// <summary>
	/// Mirror of MoveUp toward j = 3, scanning from j = 3 backwards so that the cells nearest that
	/// edge settle first.
	/// </summary>
	void MoveDown()
	{
		for(int i=3; i>=0; i--)
		{
			for(int j=3; j>=0; j--)
			{
				if(cells[i, j].obj != null && !cells[i,j].bLocked)
				{
					int nextJ = j;
					bool bMove = false;
					while(nextJ != 3)
					{
						nextJ++;
						if (cells[i, nextJ].obj != null)
						{
							if(cells[i, j].obj.tag == cells[i, nextJ].obj.tag && !cells[i, nextJ].bMerged && !cells[i, nextJ].bLocked)
							{
								StartMerge(cells[i, j], cells[i, nextJ]);
							}
							else if(nextJ-1 != j)
							{
								StartMove(cells[i, j], cells[i, nextJ-1]);
							}
							bMove = true;
							break;
						}
					}
					
					if(!bMove)
					{
						if(nextJ != j)
							StartMove(cells[i, j], cells[i, nextJ]);
					}
				}
			}
		}

	}
	/// <summary>
	/// Mirror of MoveUp along i, toward i = 0.
	/// </summary>
	void MoveLeft()
	{
		for(int i=0; i<4; i++)
		{
			for(int j=0; j<4; j++)
			{
				if(cells[i, j].obj != null && !cells[i,j].bLocked)
				{
					int nextI = i;
					bool bMove = false;
					while(nextI != 0)
					{
						nextI--;
						if (cells[nextI, j].obj != null)
						{
							if(cells[i, j].obj.tag == cells[nextI, j].obj.tag && !cells[nextI, j].bMerged && !cells[nextI, j].bLocked)
							{
								StartMerge(cells[i, j], cells[nextI, j]);
							}
							else if(nextI+1 != i)
							{
								StartMove(cells[i, j], cells[nextI+1, j]);
							}
							bMove = true;
							break;
						}
					}
					
					if(!bMove)
					{
						if(nextI != i)
							StartMove(cells[i, j], cells[nextI, j]);
					}
				}
			}
		}

	}
	/// <summary>
	/// Mirror of MoveUp along i toward i = 3, scanning from i = 3 backwards.
	/// </summary>
	void MoveRight()
	{
		for(int i=3; i>=0; i--)
		{
			for(int j=3; j>=0; j--)
			{
				if(cells[i, j].obj != null && !cells[i,j].bLocked)
				{
					int nextI = i;
					bool bMove = false;
					while(nextI != 3)
					{
						nextI++;
						if (cells[nextI, j].obj != null)
						{
							if(cells[i, j].obj.tag == cells[nextI, j].obj.tag && !cells[nextI, j].bMerged && !cells[nextI, j].bLocked)
							{
								StartMerge(cells[i, j], cells[nextI, j]);
							}
							else if(nextI-1 != i)
							{
								StartMove(cells[i, j], cells[nextI-1, j]);
							}
							bMove = true;
							break;
						}
					}
					
					if(!bMove)
					{
						if(nextI != i)
							StartMove(cells[i, j], cells[nextI, j]);
					}
				}
			}
		}

	}


	void Spawn()
	{
		// Rerolls random cells until it finds an empty one, so the board needs a free cell
		// whenever Spawn is called.
		int i = Random.Range(0, 4), j = Random.Range(0, 4);
		while(cells[i, j].obj != null)
		{
			i = Random.Range(0, 4);
			j = Random.Range(0, 4);
		}
		
		// Random.Range(0, 15) returns 0 to 14, so the value 7 comes up 1 time in 15 and selects
		// gemLevel.y.
		int gemIndex = (Random.Range(0, 15) == 7) ? (int)gemLevel.y : (int)gemLevel.x;
		
		cells[i, j].obj = Instantiate(gemStones[gemIndex],
			cells[i, j].pos , 
			gemStones[0].transform.rotation) as GameObject;
        cells[i, j].obj.GetComponent<Gem>().Spawn();

        // Runs after the new gem is placed, so the no-moves check sees the full board.
        CheckGameStats();
	}
	
	/// <summary>
	/// Clears bMerged so that the next move can merge into those cells again; runs when countMoved
	/// returns to zero.
	/// </summary>
	void Reset()
	{
		bAction = false;
		for(int i=0; i<4; i++)
		{
			for(int j=0; j<4; j++)
			{
				cells[i, j].bMerged = false;
			}
		}
	}
	void CheckGameStats()
	{
		if(bWon || Global.bGameOver)
		{
			return;
		} 
		// The goal is stored as a power of two: a bonus of 64 gives Log2 = 6, truncated to an int
		// and compared with maxGemNum.
		if(levels[levelNum].bMaxGemEnabled && highestMergedGem && (int)Mathf.Log(highestMergedGem.bonus, 2) == levels[levelNum].maxGemNum)
		{
			bWon = true;
		}
		// A nonzero gemsNum[i, j] marks a target cell whose gem must have Log2(bonus) equal to
		// that number. A matching cell is locked at once, even if other targets do not match yet.
		// Locked gems are skipped by the Move methods and cannot be merged into.
		if(levels[levelNum].bGemsGroupEnabled)
		{
			bool bAllCellsWon = true;
			for(int i=0; i< 4; i++)
			{
				for(int j=0; j<4; j++)
				{
					if(levels[levelNum].gemsNum[i, j] != 0)
					{
						if(cells[i, j].obj == null)
						{
							bAllCellsWon = false;
						}
						else if((int)Mathf.Log(cells[i, j].obj.GetComponent<Gem>().bonus, 2) != levels[levelNum].gemsNum[i, j])
						{
							bAllCellsWon = false;
						}
						else if (!cells[i, j].bLocked)
						{
							cells[i, j].bLocked = true;
							cells[i, j].obj.GetComponent<Gem>().Lock();
							lockCount++;
							// Locks 1 to 4 play PortalOpen_01 to PortalOpen_04, and the fourth
							// lock also hides the Stones object.
							if (lockCount>0 && lockCount<5)
							    portal.GetComponent<Animator>().Play("PortalOpen_0" + lockCount.ToString());
							if (lockCount == 4 && GameObject.Find("Stones") != null)
								GameObject.Find("Stones").SetActive(false);
                            if( i == 0 && j == 3)
                            {
                                hintGems[0].GetComponent<Renderer>().material.color = new Color(1, 0, 0, 0);
                            }
                            else if( i == 2 && j == 3)
                            {
                                hintGems[1].GetComponent<Renderer>().material.color = new Color(1, 0, 0, 0);
                            }
                            else if (i == 1 && j == 2)
                            {
                                hintGems[2].GetComponent<Renderer>().material.color = new Color(1, 0, 0, 0);
                            }
                            else if (i == 3 && j == 2)
                            {
                                hintGems[3].GetComponent<Renderer>().material.color = new Color(1, 0, 0, 0);
                            }
                        }
					}
				}
			}
			if(bAllCellsWon)
			{
				bWon = true;
			}
		}
		// The round ends when every cell is full and HasMoves fails for each of them. The break
		// leaves only the inner loop, but once the flag is false it stays false.
		if(!bWon && !Global.bGameOver)
		{
			bool bAllCellsBlocked = true;
			for(int i=0; i< 4; i++)
			{
				for(int j=0; j<4; j++)
				{
					if(cells[i, j].obj == null)
					{
						bAllCellsBlocked = false;
						break;
					}
					if(HasMoves(cells[i, j], i, j))
					{
						bAllCellsBlocked = false;
						break;
					}
				}
			}
			if(bAllCellsBlocked)
			{
				Global.bGameOver = bAllCellsBlocked;
				// ResetDesk waits 4.3 + (lockCount - 1) * 2 seconds, giving more time to later
				// close animations: 6.3 s with two locks, 2.3 s with none.
				portal.GetComponent<Animator>().Play("PortalClose_0" + lockCount.ToString());
				Invoke("ResetDesk", 4.3f + (lockCount-1) * 2);
			}
		}
        // Cleared so that the next batch of merges is judged on its own.
        highestMergedGem = null;
	}

	/// <summary>
	/// Clears the game-over flag and the board, including lockers, merge and lock flags and hint
	/// colours, then respawns after 0.5 s. bAction stays true until FirstSpawn runs. The score is
	/// not reset.
	/// </summary>
	void ResetDesk()
	{
		Global.bGameOver = false;
		bAction = true;
		for(int i=0; i< 4; i++)
		{
			for(int j=0; j<4; j++)
			{
				if(cells[i, j].obj != null)
				{
					cells[i, j].obj.GetComponent<Gem>().DestroyLock();
					Destroy(cells[i, j].obj);
					cells[i, j].obj = null;
				}
                cells[i, j].bMerged = false;
                cells[i, j].bLocked = false;
			}
		}
        for (int i =0; i < hintGems.Count; i++)
        {
            hintGems[i].GetComponent<Renderer>().material.color = new Color(0, 0, 0, 0);
        }
		lockCount = 0;
		portal.GetComponent<Animator>().Play("Idle");
		Invoke("FirstSpawn", 0.5f);
	}
	
	public void ShowGameOver()
	{

		// Finds the highest-bonus gem on the board, which is shown on screen unless Continue is
		// set, in which case every gem is deleted.
		for(int i=0; i< 4; i++)
		{
			for(int j=0; j<4; j++)
			{
				if(cells[i, j].obj != null && (highestMergedGem == null || highestMergedGem.bonus < cells[i, j].obj.GetComponent<Gem>().bonus))
				{
					highestMergedGem = cells[i, j].obj.GetComponent<Gem>();
				}
			}
		}
		
        Global.bGameOver = true;
        if (bContinue && Global.bGameOver)
        {
            DeleteAllGems();
        }
        else
        {
            highestMergedGem.ShowGemOnScreen();
        }

		PlayerPrefs.SetInt("EssenceScore", EssenceScore);
		// BestScore is written only when it is missing or lower than the current score.
		if(PlayerPrefs.HasKey("BestScore"))
		{
			if(PlayerPrefs.GetInt("BestScore") < score)
				PlayerPrefs.SetInt("BestScore", score);
		}
		else
		{
			PlayerPrefs.SetInt("BestScore", score);
		}
		
	}

	/// <summary>
	/// True if any orthogonal neighbour is empty, or holds a gem with the same tag while neither
	/// cell is locked. Called only for occupied cells, because it reads c.obj.tag.
	/// </summary>
	bool HasMoves(Cell c, int i, int j)
	{
		if(i > 0)
		{
			if(cells[i-1, j].obj == null || (cells[i-1, j].obj.tag == c.obj.tag && !cells[i-1, j].bLocked && !c.bLocked))
			{
				return true;
			}
		}
		if(j > 0)
		{
			if(cells[i, j-1].obj == null || (cells[i, j-1].obj.tag == c.obj.tag && !cells[i, j-1].bLocked && !c.bLocked))
			{
				return true;
			}
		}
		if(i < 3)
		{
			if(cells[i+1, j].obj == null || (cells[i+1, j].obj.tag == c.obj.tag && !cells[i+1, j].bLocked && !c.bLocked))
			{
				return true;
			}
		}
		if(j < 3)
		{
			if(cells[i, j+1].obj == null || (cells[i, j+1].obj.tag == c.obj.tag && !cells[i, j+1].bLocked && !c.bLocked))
			{
				return true;
			}
		}
		return false;
	}
	
	
	void StartMerge(Cell c1, Cell c2)
	{
        // Only one move sound plays at a time; a clip still playing is not restarted.
        if (!gemMoveAudio.isPlaying)
        {
            int rndSound = Random.Range(0, gemMoves.Count);
            gemMoveAudio.clip = gemMoves[rndSound];
            gemMoveAudio.Play();
        }
		countMoved++;
		for(int i=0; i<gemStones.Count; i++)
		{
			// The tier is found by matching c1's tag against the prefabs; both cells are emptied
			// before the result is placed in c2.
			if(c1.obj.tag == gemStones[i].tag)
			{
				GameObject c1Obj = c1.obj;
				GameObject c2Obj = c2.obj;
				c1.obj = null;
				c2.obj = null;

				// Two top-tier gems make no new gem; Merge receives null and treats it as a win.
				if(i == gemStones.Count-1)
				{
					StartCoroutine(Merge(c1Obj, c2Obj, null, Vector3.Distance(c1Obj.transform.position, c2.pos)));
				}
				else
				{
					// The next-tier gem is created hidden at c2 and revealed by Merge when c1
					// arrives.
					c2.obj = Instantiate(gemStones[i+1], 
								c2.pos, 
								gemStones[i+1].transform.rotation) as GameObject;
					c2.obj.SetActive(false);
					c2.bMerged = true;
					if(c2.obj.tag == gemStones[gemStones.Count-1].tag && cellVictory == null)
					{
						cellVictory = c2;
					}

					if(highestMergedGem == null || highestMergedGem.bonus < c2.obj.GetComponent<Gem>().bonus)
					{
						highestMergedGem = c2.obj.GetComponent<Gem>();
					}

					StartCoroutine(Merge(c1Obj, c2Obj, c2.obj, Vector3.Distance(c1Obj.transform.position, c2.pos)));
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Each step waits deltaTime / moveSpeed seconds, moves c1Obj one eased step toward c2Obj, then
	/// starts a new instance of itself until the gems meet.
	/// </summary>
	IEnumerator Merge(GameObject c1Obj, GameObject c2Obj, GameObject mergedObj, float distance)
	{
		bAction = true;
		yield return new WaitForSeconds(Time.deltaTime / moveSpeed);
		// coe eases the speed around the halfway point: with distance 1 and 0.8 remaining, coe is
		// 0.5/0.8 = 0.625; with 0.25 remaining, it is 0.25/0.5 = 0.5. At 60 fps and moveSpeed 15 a
		// step is 0.25 * coe.
		float coe;
		if(Vector3.Distance(c1Obj.transform.position, c2Obj.transform.position) <= distance / 2)
		{
		    coe = Vector3.Distance(c1Obj.transform.position, c2Obj.transform.position) / (distance / 2);
		}
		else
		{
		    coe = (distance/2)/Vector3.Distance(c1Obj.transform.position, c2Obj.transform.position);
		}
		c1Obj.transform.position = Vector3.MoveTowards(c1Obj.transform.position, c2Obj.transform.position, Time.deltaTime * moveSpeed * coe);
		// Snapping within deltaTime stops the shrinking coe from stalling the last part of the
		// approach.
		if(Vector3.Distance(c1Obj.transform.position, c2Obj.transform.position) <= Time.deltaTime)
		{
			c1Obj.transform.position = c2Obj.transform.position;
			countMoved -= 1;
            // The merge adds twice the moving gem's bonus: two gems with a bonus of 8 add 16.
            score += 2 * c1Obj.GetComponent<Gem>().bonus;

			Destroy(c1Obj);
			Destroy(c2Obj);

			if(mergedObj == null)
			{
				bWon = true;
                DeleteAllGems();
                PlayerPrefs.SetInt("EssenceScore", EssenceScore);
				if(PlayerPrefs.HasKey("BestScore"))
				{
					if(PlayerPrefs.GetInt("BestScore") < score)
						PlayerPrefs.SetInt("BestScore", score);
				}
				else
				{
					PlayerPrefs.SetInt("BestScore", score);
				}
			}
			else
			{

				mergedObj.SetActive(true);
				mergedObj.GetComponent<Gem>().ShowMergeParticle();
				mergedObj.GetComponent<Gem>().ScaleGem();
				mergedObj.GetComponent<Gem>().PlayMergeSound();

				// Making the top tier wins unless Continue is set; Firework is scheduled only for
				// the first win.
				if(mergedObj.tag == gemStones[gemStones.Count-1].tag && !bContinue)
				{
                    if (!bWon)
                    {
                        Invoke("Firework", 0.8f);
                    }
					bWon = true;
                
					PlayerPrefs.SetInt("EssenceScore", EssenceScore);
					if(PlayerPrefs.HasKey("BestScore"))
					{
						if(PlayerPrefs.GetInt("BestScore") < score)
							PlayerPrefs.SetInt("BestScore", score);
					}
					else
					{
						PlayerPrefs.SetInt("BestScore", score);
					}
				}
					
				if(countMoved == 0)
				{
					Reset();
					// The last coroutine to finish spawns a gem unless the game is both won and
					// continued.
					if(!bWon || !bContinue)
						Spawn();
				}
			}
		}
		else
		{
			StartCoroutine(Merge(c1Obj, c2Obj, mergedObj, distance));
		}
	}
	
	void StartMove(Cell c1, Cell c2)
	{
		countMoved++;
		// The references move before the animation, so later scans in the same move see the new
		// layout. The distance is measured from the gem's current position.
		c2.obj = c1.obj;
		c1.obj = null;
		StartCoroutine(MoveTo(c2.obj, c2.pos, Vector3.Distance(c2.obj.transform.position, c2.pos)));
        if (!gemMoveAudio.isPlaying)
        {
            int rndSound = Random.Range(0, gemMoves.Count);
            gemMoveAudio.clip = gemMoves[rndSound];
            gemMoveAudio.Play();
        }
	}
	/// <summary>
	/// Uses the same easing as Merge, but snaps only within deltaTime / 20.
	/// </summary>
	IEnumerator MoveTo(GameObject gObj, Vector3 pos, float distance)
	{
		bAction = true;
		yield return new WaitForSeconds(Time.deltaTime / moveSpeed);
		if(gObj != null)
		{
			float coe;
			if(Vector3.Distance(gObj.transform.position, pos) <= distance / 2)
			{
			    coe = Vector3.Distance(gObj.transform.position, pos) / (distance / 2);
			}
			else
			{
			    coe = (distance/2)/Vector3.Distance(gObj.transform.position, pos);
			}
			gObj.transform.position = Vector3.MoveTowards(gObj.transform.position, pos, Time.deltaTime * moveSpeed * coe);
			if(Vector3.Distance(gObj.transform.position, pos) <= Time.deltaTime / 20)
			{
				gObj.transform.position = pos;
				countMoved -= 1;
				if(countMoved == 0)
				{
					Reset();
					if(!bWon || !bContinue)
						Spawn();
				}
			}
			else
			{
				StartCoroutine(MoveTo(gObj, pos, distance));
			}
		}
		else
		{
			// If the gem was destroyed mid-move, the move still counts as finished, so the spawn
			// is not lost.
			countMoved -= 1;
			if(countMoved == 0)
			{
				Reset();
				if(!bWon || !bContinue)
					Spawn();
			}
		}
	}
	
	/// <summary>
	/// Shows the first top gem, recorded in cellVictory, on screen.
	/// </summary>
	void Firework()
	{
		cellVictory.obj.GetComponent<Gem>().ShowGemOnScreen();
	}
	
	/// <summary>
	/// Destroys the gem objects but leaves their references in the cells.
	/// </summary>
	void DeleteAllGems()
	{
		for(int i=0; i<4; i++)
		{
			for(int j=0; j<4; j++)
			{
				if(cells[i, j].obj != null)
				{
					Destroy(cells[i, j].obj);
				}
			}
		}
	}
	
	/// <summary>
	/// One board cell. pos is fixed at Start, obj is the gem it holds, bMerged marks a cell that
	/// received a merge during the current move, and bLocked marks a cell that matched its target.
	/// </summary>
	public class Cell
	{
		public Vector3 pos;
		public GameObject obj;
		public GameObject collider;
		public GameObject portal;
		public bool bMerged = false;
		public bool bLocked = false;
	}

	public class Portal
	{
		public Portal gate;
		public Cell cell;
	}
}
