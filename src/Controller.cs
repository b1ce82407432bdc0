/*
 * Runs the endless-runner play: this object advances each frame, a tap flips the sideways force on
 * the ball, and prefab level segments are placed ahead as the end of the newest one comes near. A
 * collision freezes the ball and shows either a revive offer, which AdsManager completes, or the
 * death screen with an interstitial and possibly a gift. Diamonds, best score, sound, skins,
 * finished levels and gift count live in PlayerPrefs. Restart reloads the Main scene, so Awake
 * rebuilds all state from those keys.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class Controller : MonoBehaviour
{
	[Header("MOVEMENT")]
	public Rigidbody rb;
	public Transform cam;
	[HideInInspector]
	public int direction;
	public Transform StartParticleSystem;

	[Header("PATH BUILDER")]
    public List<GameObject> Level;
	/// <summary>
	/// LevelDifficultyMask, LevelCompleteMask and LevelUsedMask are indexed like Level and must be
	/// at least Level.Count long; CreatePath selects on difficulties 0 to 3.
	/// </summary>
	public int[] LevelDifficultyMask;
	public int[] LevelCompleteMask;
	public int[] LevelUsedMask;
	public GameObject DiamondArray;
	public Material ObstacleMat;
	public Color C1, C2, C3;

	[Header("SCREEN")]
	public GameObject StartScreen;
	public GameObject RunningScreen;
	public GameObject ReviveScreen;
	public GameObject DeadScreen;
	public GameObject SkinScreen;

	[Header("UI")]
	public GameObject Tutorial;
	public GameObject PlayerNotif;
	public Image[] SkinButtons;
	public Text DiamondText;
	public Image ReviveClockImage;
	[HideInInspector]public bool revived;
	public Text Score, BestText;
	public GameObject Gift;

	[Header("OTHER")]
	public Image Sound;
	public Sprite SoundOn, SoundOff;

	[HideInInspector]public int currentPlayer = -1;
	private List<GameObject> CreatedPlatforms = new List<GameObject> ();
	private int index = -1;
	private List<int> autoReceivedPlayers = new List<int> { 0, 1, 2 };
	private List<int> diamondPlayers = new List<int> { 3, 4, 5, 6 };
	public float forwardSpeed = 8f;
	public float sideSpeed = 80f;
	private float cameraOffset;
	/// <summary>
	/// True once CreatePath has picked an unfinished difficulty-0 or difficulty-1 level; a crash in
	/// such a run records no best score.
	/// </summary>
	private bool tutorialWasUsedInThisRun;
	private int maxDifficulty;
	[HideInInspector]public float savedTimeScale;
	private float timeOfCrash;

	void Awake()
	{
		// Sets the orthographic size from where the bottom-left screen corner falls at depth 23:
		// if its world x is -16.2, the scale is 0.5 and the size 6.5.
		var cameraScale = -8.1f / cam.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(0,0,23)).x;
		cam.GetComponent<Camera>().orthographicSize = 13f * cameraScale;
		StartParticleSystem.position = new Vector3(0.02f, 0, cam.GetComponent<Camera>().ScreenToWorldPoint(Vector3.zero).z + 0.5f);
        Time.timeScale = 1f;

        cam.position = new Vector3(0f, 23f, transform.position.z + 7f + cameraOffset);

        DiamondText.text = PlayerPrefs.GetInt("Diamond").ToString();

        PlayerPrefs.SetInt("Player0", 1);
        // A missing Player key marks a first launch, which gets skin 0, sound on and the tutorial.
        if (!PlayerPrefs.HasKey("Player"))
        {
            PlayerPrefs.SetInt("Player", 0);
            PlayerPrefs.SetInt("Sound", 1);
            Tutorial.SetActive(true);
        }

        for (int i = 0; i < SkinButtons.Length; i++)
        {
            if(PlayerPrefs.GetInt("Player") == i)
                currentPlayer = i;

            // Each skin is a child of this transform at the same index as its button, and only the
            // saved one stays active.
            transform.GetChild(i).gameObject.SetActive(PlayerPrefs.GetInt("Player") == i);
        }

        // Two toggles leave the stored Sound value unchanged but apply its sprite and listener
        // volume; on a first launch Sound is 1, so sound ends on.
        SoundOnOff();
        SoundOnOff();
		PlayerNotif.SetActive(PlayerPrefs.HasKey("isNewPlayer"));
		RebuildLevelCompleteMask();
		CreatePath();
    }

	private void RebuildLevelCompleteMask()
	{
		for(int i = 0; i < LevelCompleteMask.Length; i++)
		{
			LevelCompleteMask[i] = PlayerPrefs.GetInt("LevelComplete" + i.ToString());
		}
	}

	/// <summary>
	/// Chooses the next segment. The first choice is the first unfinished, unused level of
	/// difficulty 0 or 1. Otherwise it picks a random unused difficulty-2 level. Once difficulty 2
	/// has been reached and none are left, it picks a random unused difficulty-3 level, or any
	/// difficulty-3 level once all have been used.
	/// </summary>
	private void CreatePath()
	{
		// Example: difficulties [0, 1, 2, 2, 3], levels 0 and 1 complete, none used: candidates
		// are {2, 3}, the next call takes the other one, and the third takes level 4.
		index = -1;
		int levelsUsed = 0;
		foreach(int value in LevelUsedMask)
           levelsUsed += value; 

		List<int> candidateLevels = new List<int>();
		for(int i = 0; i < Level.Count; i++)
		{
			if(LevelCompleteMask[i] == 0 &&
			(LevelDifficultyMask[i] == 0 || LevelDifficultyMask[i] == 1) &&
			LevelUsedMask[i] == 0)
			{
				tutorialWasUsedInThisRun = true;
				index = i;
				maxDifficulty = LevelDifficultyMask[i];
				break;
			}
			
			if(maxDifficulty <= 2 && LevelUsedMask[i] == 0 && LevelDifficultyMask[i] == 2)
				candidateLevels.Add(i);
		}
		if(index == -1 && candidateLevels.Count > 0)
		{
			maxDifficulty = 2;
			index = candidateLevels[UnityEngine.Random.Range(0, candidateLevels.Count)];
		}

		if(index == -1 && maxDifficulty >= 2)
		{
			for(int i = 0; i < Level.Count; i++)
			{
				if(LevelUsedMask[i] == 0 && LevelDifficultyMask[i] == 3)
				{
					maxDifficulty = 3;
					candidateLevels.Add(i);
				}
			}
			if(candidateLevels.Count == 0)
				for(int i = 0; i < Level.Count; i++)
					if(LevelDifficultyMask[i] == 3)
						candidateLevels.Add(i);
			index = candidateLevels[UnityEngine.Random.Range(0, candidateLevels.Count)];
		}

		// Each segment starts 25 units past the Border child of the previous one; the first sits
		// at the origin.
		Vector3 levelPos = CreatedPlatforms.Count > 0 ? CreatedPlatforms[CreatedPlatforms.Count - 1].transform.Find("Border").position + new Vector3(0, 0, 25) : Vector3.zero;
		CreatedPlatforms.Add(Instantiate(Level[index], levelPos, Quaternion.identity));
		Instantiate(DiamondArray, CreatedPlatforms[CreatedPlatforms.Count - 1].transform.Find("Border").position + new Vector3(0,0,8f), Quaternion.identity);
		// A used level is not picked again while this scene lives, until every hard level is used.
		LevelUsedMask[index] = 1;
		CreatedPlatforms[CreatedPlatforms.Count - 1].SetActive(true);
	}

    void Update()
    {
        // Moving stops while the body is kinematic, that is between a crash and a revive; x is
        // held within ±7.8.
        if (!rb.isKinematic)
            transform.position = new Vector3(Mathf.Clamp(transform.position.x, -7.8f, 7.8f), transform.position.y, transform.position.z + forwardSpeed * Time.deltaTime);

        Color nextColor = C1;
        // Obstacle colour follows z in 200-unit bands: at z = 210 the blend is 10 / 20 = 0.5 from
        // C1 to C2, and from z = 420 on it stays C3.
        switch ((int)(transform.position.z / 200f))
        {
            case (0): nextColor = C1; break;
            case (1): nextColor = Color.Lerp(C1, C2, Mathf.Clamp(transform.position.z - 200f, 0, 20) / 20f); break;
            case (2): nextColor = Color.Lerp(C2, C3, Mathf.Clamp(transform.position.z - 400f, 0, 20) / 20f); break;
            case (3):
            case (4):
            default: nextColor = Color.Lerp(C2, C3, Mathf.Clamp(transform.position.z - 400f, 0, 20) / 20f); break;
        }
        ObstacleMat.color = nextColor;


        if (Input.GetKey(KeyCode.D))//удаление данных из игры
        {
            PlayerPrefs.DeleteAll();
        }
        if (Input.GetKey(KeyCode.M))//добавление 100 алмазов
        {
            PlayerPrefs.SetInt("Diamond", PlayerPrefs.GetInt("Diamond") + 100);
        }


        // Score is ball z divided by 5, truncated: z = 103 scores 20.
        Score.text = ((int)(rb.gameObject.transform.position.z / 5f)).ToString();

        // Getting within 20 units of the newest Border marks that level complete in PlayerPrefs
        // and appends the next segment.
        if (transform.position.z + 20f > CreatedPlatforms[CreatedPlatforms.Count - 1].transform.Find("Border").position.z)
        {
            PlayerPrefs.SetInt("LevelComplete" + index.ToString(), 1);
            CreatePath();
        }

        if(transform.position.z - 10f > CreatedPlatforms[CreatedPlatforms.Count - 1].transform.Find("Border").position.z)
        {
            CreatedPlatforms[CreatedPlatforms.Count - 1].SetActive(false);
        }

        if(RunningScreen.activeInHierarchy)
			{
				// While running, the time scale grows by 0.007 per real second, so it climbs from
				// 1 to the 1.4 cap in about 57 seconds.
				Time.timeScale += 0.007f * Time.unscaledDeltaTime;
				Time.timeScale = Mathf.Clamp(Time.timeScale, 1f, 1.4f);
			}
    }

	void LateUpdate()
	{
        if (!rb.isKinematic)
            cam.Translate(0, forwardSpeed * Time.deltaTime, 0);
    }

    void FixedUpdate()
    {
		rb.AddForce(direction * sideSpeed, 0, 0);
		// Sideways speed is capped at 0.7 of forwardSpeed, which is ±5.6 with the default 8.
		rb.velocity = new Vector3(Mathf.Clamp(rb.velocity.x, -forwardSpeed * 0.7f, forwardSpeed * 0.7f), rb.velocity.y, rb.velocity.z);
    }

    public void ChangeDirection()
    {
        // Flips between -1 and 1; from 0, at start or after a revive, the first tap gives -1.
        direction *= -1;
		if(direction == 0)
			direction = -1;
    }

    void OnCollisionEnter()
    {
        if (!rb.isKinematic)
        {
			// Only the first contact counts, since the body turns kinematic below; the time scale
			// is saved for a revive and reset to 1.
			savedTimeScale = Time.timeScale;
			Time.timeScale = 1f;
			timeOfCrash = Time.time;
			Vibration.Vibrate(50);
			StartCoroutine("ShakeTheCamera");
            transform.GetChild(currentPlayer).GetChild(0).gameObject.GetComponent<ParticleSystem>().Play();
            rb.isKinematic = true;
            RunningScreen.SetActive(false);

            if (!tutorialWasUsedInThisRun)
            {
				// Clamp with the old best as minimum and the score as maximum keeps the larger: a
				// score of 12 against a best of 15 stores 15.
				PlayerPrefs.SetInt("Best", Mathf.Clamp((int)(rb.gameObject.transform.position.z / 5f), PlayerPrefs.GetInt("Best"), (int)(rb.gameObject.transform.position.z / 5f)));
                BestText.text = "Best: " + PlayerPrefs.GetInt("Best");
            }
			else
				BestText.gameObject.SetActive(false);

            // A revive is offered when the score is above 20, meaning ball z is over 100, and no
            // revive was taken yet.
            if (rb.gameObject.transform.position.z / 5f > 20 && !revived)
            {
                ReviveScreen.SetActive(true);
                StartCoroutine(ReviveClock());
            }
            else
            {
                GetComponent<AdsManager>().ShowInter();
                DeadScreen.SetActive(true);
                // Thresholds are real seconds since launch: the first gift of a session appears
                // after 300, the second after 600, or after 120 if none was ever opened.
                if (Time.unscaledTime >= 300 * (GiftsReceived.Count + 1))
                    Gift.SetActive(true);

                if (PlayerPrefs.GetInt("Gifts") == 0 && Time.unscaledTime >= 120)
                    Gift.SetActive(true);
            }
        }
	}

	public IEnumerator ShakeTheCamera()
	{
		while(Time.time - timeOfCrash < 0.2f)
		{
			// For 0.2 s the camera jitters randomly, kept within 2 units of its rest x and z, then
			// snaps back.
			cam.Translate(UnityEngine.Random.Range(-20, 20) * Time.deltaTime, 0, UnityEngine.Random.Range(-20, 20) * Time.deltaTime);
			cam.position = new Vector3(
				Mathf.Clamp(cam.position.x, -2f, 2f),
				23f,
				Mathf.Clamp(cam.position.z, transform.position.z + 7f + cameraOffset - 2f, transform.position.z + 7f + cameraOffset + 2f));
			yield return null;
		}
       		cam.position = new Vector3(0f, 23f, transform.position.z + 7f + cameraOffset);
	}

    public void SoundOnOff()
    {       
      
        if (PlayerPrefs.GetInt("Sound") == 1)
            PlayerPrefs.SetInt("Sound", 0);
        else
            PlayerPrefs.SetInt("Sound", 1);

        if (PlayerPrefs.GetInt("Sound") == 0)
        {
            Sound.sprite = SoundOff;
            AudioListener.volume = 0f;
        }
        else
        {
            Sound.sprite = SoundOn;
            AudioListener.volume = 1f;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Diamond")
        {
            PlayerPrefs.SetInt("Diamond", PlayerPrefs.GetInt("Diamond") + 1);
            DiamondText.text = PlayerPrefs.GetInt("Diamond").ToString();
            other.gameObject.SetActive(false);
        }
    }

    public void OpenGift()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            Gift.transform.GetChild(0).gameObject.SetActive(false);
            Gift.transform.GetChild(1).gameObject.SetActive(true);
            Gift.transform.GetChild(2).gameObject.SetActive(false);
            int add = 0;

            // The first gift ever gives 95 diamonds, later ones 10 to 15.
            if (PlayerPrefs.GetInt("Gifts") == 0)
                add = 95;
            else
                add = UnityEngine.Random.Range(10, 16);

            Gift.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Text>().text = add.ToString();
            PlayerPrefs.SetInt("Diamond", PlayerPrefs.GetInt("Diamond") + add);
            DiamondText.text = PlayerPrefs.GetInt("Diamond").ToString();
            PlayerPrefs.SetInt("Gifts", PlayerPrefs.GetInt("Gifts") + 1);
            GiftsReceived.Count++;
        }
        else
        {
            Gift.transform.GetChild(0).gameObject.SetActive(false);
            Gift.transform.GetChild(1).gameObject.SetActive(false);
            Gift.transform.GetChild(2).gameObject.SetActive(true);
        }
    }

    public IEnumerator ReviveClock()
    {
        while (ReviveClockImage.fillAmount > 0f && !revived)
        {
            // From a full fill of 1 the clock empties in about 5 seconds; a revive stops it early
            // without showing the death screen.
            ReviveClockImage.fillAmount -= Time.fixedUnscaledDeltaTime / 5f;
            yield return new WaitForFixedUpdate();
        }

        if (!revived)
        {
            ReviveScreen.SetActive(false);
            DeadScreen.SetActive(true);
        }
    }

    public void Restart()
    {
        // Best-score unlocks (10 for skin 1, 30 for skin 2) and holding 100 diamonds set
        // isNewPlayer, which makes Awake show PlayerNotif after the reload.
        if (PlayerPrefs.GetInt("Best") >= 10 && !PlayerPrefs.HasKey("Player1"))
        {
            PlayerPrefs.SetInt("Player1", 1);
            PlayerPrefs.SetInt("isNewPlayer", 1);
        }

        if (PlayerPrefs.GetInt("Best") >= 30 && !PlayerPrefs.HasKey("Player2"))
        {
            PlayerPrefs.SetInt("Player2", 1);
            PlayerPrefs.SetInt("isNewPlayer", 1);
        }

        if (PlayerPrefs.GetInt("Diamond") >= 100)
            PlayerPrefs.SetInt("isNewPlayer", 1);

        SceneManager.LoadScene("Main");
    }

    public void SkinButton()
    {
        PlayerPrefs.DeleteKey("isNewPlayer");
        PlayerNotif.SetActive(false);
        if (PlayerPrefs.GetInt("Best") >= 10 && !PlayerPrefs.HasKey("Player1"))
            PlayerPrefs.SetInt("Player1", 1);

        if (PlayerPrefs.GetInt("Best") >= 30 && !PlayerPrefs.HasKey("Player2"))
            PlayerPrefs.SetInt("Player2", 1);

        for (int i = 0; i < SkinButtons.Length; i++)
        {
            // Child 0 of a button shows for an unlocked skin, child 1 for a locked one.
            SkinButtons[i].gameObject.transform.GetChild(0).gameObject.SetActive(PlayerPrefs.HasKey("Player" + i));
            SkinButtons[i].gameObject.transform.GetChild(1).gameObject.SetActive(!PlayerPrefs.HasKey("Player" + i));
        }
    }

    public void ChooseSkin(int index)
    {
        if (PlayerPrefs.HasKey("Player" + index))
        {
            StartScreen.SetActive(true);
            SkinScreen.SetActive(false);
            currentPlayer = index;
            PlayerPrefs.SetInt("Player", index);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(index == i);
            }
        }
        else
        {
            // A locked skin can be bought only if it is in diamondPlayers and 100 diamonds are
            // held; SkinButton then redraws the buttons.
            if (diamondPlayers.Contains(index) && PlayerPrefs.GetInt("Diamond") >= 100)
            {
                PlayerPrefs.SetInt("Diamond", PlayerPrefs.GetInt("Diamond") - 100);
                PlayerPrefs.SetInt("Player" + index, 1);
                DiamondText.text = PlayerPrefs.GetInt("Diamond").ToString();                
                SkinButton();
            }
        }
    }
}
