/*
 * Loads the environment scene for the configured track additively and applies matching lighting,
 * then builds an endless road from the RoadPiece objects found there. Start polls until pieces
 * exist, hides them all, lays up to three end to end from z = -30 in a ring buffer, and only then
 * sets Initialized. Each frame a new piece is chained onto the current end point once that point
 * is less than 100 ahead of the camera, reusing the oldest ring slot. Busy pieces whose end lies
 * more than 50 behind the player are hidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoadManager : MonoBehaviour
{
    /// <summary>
    /// Static so that other code can check readiness; it is reset in Awake and OnDestroy and set
    /// true only after the first pieces are placed.
    /// </summary>
    public static bool Initialized { get; private set; }

    [SerializeField] private Transform camTransform;

    private RoadPiece[] piecesPool;
    private RoadPiece[] activePieces;
    private int firstPieceIndex = 0;
    private Vector3 topPosition;
    private RoadTexturesContainer roadTextures;


    private void Awake()
    {
        Initialized = false;
        string trackName = string.Empty;

        // An unknown track type throws before any scene is loaded.
        switch (RaceManager.Config.Track)
        {
            case TrackType.Evening:
                trackName = "Patterns_Evening";
                RenderSettings.fog = false;
                RenderSettings.ambientSkyColor = ColorConverter.HexToColor("605956");
                break;
            case TrackType.Night:
                trackName = "Patterns_Night";
                RenderSettings.fog = false;
                RenderSettings.ambientSkyColor = ColorConverter.HexToColor("242731");
                break;
            case TrackType.Noonday:
                trackName = "Patterns";
                RenderSettings.fog = false;
                break;
            case TrackType.Rain:
                trackName = "Patterns_Rain";
                RenderSettings.fog = true;
                RenderSettings.ambientSkyColor = ColorConverter.HexToColor("858585");
                RenderSettings.fogColor = ColorConverter.HexToColor("4A4D52");
                break;
            case TrackType.AfterRain:
                trackName = "Patterns_AfterRain";
                RenderSettings.fog = false;
                RenderSettings.ambientSkyColor = ColorConverter.HexToColor("858585");
                break;
            case TrackType.Desert:
                trackName = "Desert_Road";
                RenderSettings.fog = false;
                break;
            case TrackType.DesertStorm:
                trackName = "Desert_Road_Storm";
                RenderSettings.ambientSkyColor = ColorConverter.HexToColor("381D08");
                RenderSettings.fog = false;
                break;
            default:
                throw new System.Exception("Invalid track type");
        }

        SceneManager.LoadScene(trackName, LoadSceneMode.Additive);
    }

    private IEnumerator Start()
    {
        // The additively loaded scene is not present at once, so pieces are searched for every 0.1
        // seconds until at least one is found.
        while (piecesPool == null || piecesPool.Length == 0)
        {
            yield return new WaitForSeconds(0.1f);
            piecesPool = FindObjectsOfType<RoadPiece>();
        }

        disableAllPieces();
        initializeActivePieces();
        Initialized = true;
        updateRoadTextures();
        disableFog();
    }

    private void disableFog()
    {
        // Custom fog objects are switched off only at quality levels 0 and 1.
        if (QualitySettings.GetQualityLevel() < 2)
        {
            GameObject[] fogsCollection = GameObject.FindGameObjectsWithTag("CustomFog");

            if (fogsCollection != null)
            {
                foreach (var fog in fogsCollection)
                {
                    fog.SetActive(false);
                }
            }
        }
    }

    private void OnDestroy()
    {
        Initialized = false;
    }

    private void updateRoadTextures()
    {
        if (roadTextures == null)
        {
            roadTextures = Resources.Load<RoadTexturesContainer>("RoadTexturesContainer");
        }

        // One-direction traffic gets the road textures without the line and two-direction traffic
        // gets the lined ones; any other mode leaves the materials unchanged.
        if (RaceManager.Config.Mode == TrafficMode.OneDirection)
        {
            roadTextures.swapTexturesToEmpty();
        }
        else if (RaceManager.Config.Mode == TrafficMode.TwoDirections)
        {
            roadTextures.swapTexturesToWithLine();
        }

        // The container reference is dropped before unused assets are unloaded, so the asset
        // itself can be released.
        roadTextures = null;
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    private void disableAllPieces()
    {
        foreach (var piece in piecesPool)
        {
            piece.SetActivePiece(false);
        }
    }

    private void initializeActivePieces()
    {
        // At most three pieces are active; with a smaller pool, every piece is used.
        activePieces = new RoadPiece[Mathf.Min(3, piecesPool.Length)];

        firstPieceIndex = 0;
        topPosition = new Vector3(0, 0, -30);

        for (int i = 0; i < activePieces.Length; i++)
        {
            generateNewPiece();
        }
    }

    private void generateNewPiece()
    {
        // Uses the slot one past firstPieceIndex and retires the piece in it, then records that
        // slot as the new firstPieceIndex. For example, with three slots and firstPieceIndex 0,
        // the first pass fills slots 1, 2 and 0 in that order.
        var useIndex = getNextActivePieceIndex(firstPieceIndex);

        if (activePieces[useIndex] != null)
        {
            activePieces[useIndex].SetActivePiece(false);
            activePieces[useIndex] = null;
        }

        activePieces[useIndex] = getRandomPiece();

        activePieces[useIndex].SetActivePiece(true);
        activePieces[useIndex].PlaceTo(topPosition);
        // The next piece starts where this one ends.
        topPosition = activePieces[useIndex].GetFinishWorldPoint();

        firstPieceIndex = getNextActivePieceIndex(firstPieceIndex);
    }

    private RoadPiece getRandomPiece()
    {
        // Starts at a random index and scans forward, wrapping around, to the first piece that is
        // not busy; the loop ends only when such a piece exists.
        var randomIndex = UnityEngine.Random.Range(0, piecesPool.Length);

        while (piecesPool[randomIndex].IsBusy)
        {
            randomIndex = getNextPoolPieceIndex(randomIndex);
        }

        return piecesPool[randomIndex];
    }

    private int getNextActivePieceIndex(int val)
    {
        val++;
        if (val >= activePieces.Length) val = 0;
        return val;
    }

    private int getNextPoolPieceIndex(int val)
    {
        val++;
        if (val >= piecesPool.Length) val = 0;
        return val;
    }

    private void Update()
    {
        if (Initialized && camTransform != null)
        {
            if (topPosition.z - camTransform.position.z < 100)
            {
                generateNewPiece();
            }

            foreach (var activePiece in activePieces)
            {
                if (activePiece.IsBusy)
                {
                    // Hiding only turns the renderers off; the piece stays busy and keeps its slot
                    // until generateNewPiece reuses it.
                    if (activePiece.GetFinishWorldPoint().z < CarController.Player.transform.position.z - 50)
                    {
                        activePiece.Show(false);
                    }
                }
            }
        }
    }
}
