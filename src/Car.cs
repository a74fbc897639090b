/*
 * The car component links a scene car to its saved profile entry and its catalogue entry, and both
 * are found through CarId. On Start it marks the car as purchased if the profile holds it, and it
 * configures the CarController for the player's car. Speed, acceleration and clutch are live views
 * onto the profile's config. Body appearance comes from a Colors entry whose SkinId selects the
 * plain colour, custom skin or chameleon mode, and SearchBodyAndSwitch swaps the body material
 * slot accordingly. The wheel disks are rebuilt under the WheelsPivot children whenever the
 * component is enabled or SetDisk is called.
 */
using Core;
using Core.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Car : CarSound
{    
    /// <summary>
    /// Every profile lookup (PlayerData.GetCarById) and catalogue lookup (GameDataBase.GetCarById)
    /// below goes through this id.
    /// </summary>
    public int CarId;
    [NonSerialized]
    public string NameId;
    /// <summary>
    /// Start sets this to true only when the profile's CarsFixed holds this car's key. This class
    /// never sets it back to false.
    /// </summary>
    public bool IsPurchased;
    [NonSerialized]
    public CarData Data;

    public Material[] BodyMaterial;
    public Material Color;
    public Material Custom;
    public Material ChameleonMaterial;
    /// <summary>
    /// This flag is NonSerialized and starts false. The ConditionalHide attributes on the next
    /// three fields refer to it by name, as the material-light fields below do with
    /// IsMaterialLight.
    /// </summary>
    [Header("Новый тип света(Mesh)")]
    [NonSerialized]
    public bool IsMeshLight = false;
    [ConditionalHide("IsMeshLight", true)]
    public MeshRenderer _HeadLight;
    [ConditionalHide("IsMeshLight", true)]
    public MeshRenderer _BreakLight;
    [ConditionalHide("IsMeshLight", true)]
    public MeshRenderer _ReverceLight;

    [Header("Старый тип света(Material)")]
    [NonSerialized]
    public bool IsMaterialLight = false;
    [ConditionalHide("IsMaterialLight", true)]
    public Material HeadLight;
    [ConditionalHide("IsMaterialLight", true)]
    public Material BreakLight;
    [ConditionalHide("IsMaterialLight", true)]
    public Material ReverceLight;
    [ConditionalHide("IsMaterialLight", true)]
    public Material Plastic;
    [ConditionalHide("IsMaterialLight", true)]
    public Material Glass;

    /// <summary>
    /// Nothing is cached here. Each get or set looks the car up in the profile and reads or writes
    /// its Config directly, so a set changes the profile data itself.
    /// </summary>
    public float MaxSpeed { get => ProfileData.Instance.PlayerData.GetCarById(CarId).Config.ms; set => ProfileData.Instance.PlayerData.GetCarById(CarId).Config.ms = value; }
    public float Acceleration { get => ProfileData.Instance.PlayerData.GetCarById(CarId).Config.a; set => ProfileData.Instance.PlayerData.GetCarById(CarId).Config.a = value; }
    public float Clutch { get => ProfileData.Instance.PlayerData.GetCarById(CarId).Config.c; set => ProfileData.Instance.PlayerData.GetCarById(CarId).Config.c = value; }
    public Transform[] WheelDummy;
    private GameObject[] CurrentDisks;
    [HideInInspector]
    public Material WheelMaterial;
    [HideInInspector]
    public Material TuningMaterial;

    private IPurchaseble _purchasebleImplementation;

    /// <summary>
    /// These factors are keyed by SkinId and scale the catalogue's DefaultSkinTiling for custom
    /// skins. A SkinId missing from this table makes the custom path throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, float> TilingFactors = new Dictionary<string, float>()
    {
        {"customSkin0", 1.0f},
        {"customSkin1", 1.0f},
        {"customSkin2", 0.25f},
        {"customSkin3", 0.375f},
        {"customSkin4", 0.5f}
    };

    public float Stars { get=> ProfileData.Instance.PlayerData.GetCarById(CarId).Config.K; }

    private void Start()
    {
        // Scans the CarsFixed keys for the key the database derives from CarId. Data and
        // IsPurchased are assigned only on a match.
        foreach (var key in ProfileData.Instance.PlayerData.CarsFixed.Keys)
            if (key == DataBase.PlayerData.GetCarKey(CarId))
            {
                Data = ProfileData.Instance.PlayerData.CarsFixed[key];
                IsPurchased = true;
                break;
            }

        // Only the player-controlled car has its controller configured, and it uses the profile
        // config captured in Data.
        if(GetComponent<CarController>().isControllerByPlayer)
        {
            var carController = GetComponent<CarController>();
            carController.ConfigurateCar(Data.Config);
        }
    }

    private void OnEnable()
    {
        // The disk index comes from the profile entry of ProfileData.CurrentCar, not from this
        // component's CarId, and only element 0 of DiskAndColorIndex is used.
        SetDisk(ProfileData.Instance.PlayerData.GetCarById(ProfileData.CurrentCar.carId).DiskAndColorIndex[0]);
    }

    /// <summary>
    /// Replaces the body material on every renderer tagged "Body", in each material slot whose name
    /// contains "body" in any letter case. The type must be "Color", "Custom" or "Chameleon".
    /// Afterwards BodyMaterial[0] is updated and the cube map refreshed.
    /// </summary>
    void SearchBodyAndSwitch(string type, Colors colors)
    {        
        Renderer [] rend = GetComponentsInChildren<Renderer>();

        foreach (var r in rend)
            if (r.gameObject.CompareTag("Body"))
                for (int i = 0; i < r.materials.Length; i++)
                    if(r.materials[i].name.ToLower().Contains("body"))
                    {
                        switch (type)
                        {
                            case "Color":
                                // A slot whose material already has the target's name is left
                                // alone, so reapplying the same mode does not touch it.
                                if (r.materials[i].name != Color.name)
                                {
                                    UnityEngine.Color newColor = ColorConverter.HexToColor(colors.HexColor);
                                    // Renderer.materials returns a copy of the array. The slot is
                                    // changed in that copy and the whole array is assigned back,
                                    // since editing the copy alone would not change the renderer.
                                    Material[] tempMetarials = r.materials;
                                    tempMetarials[i] = Color;
                                    // The tint is written onto the Color material object itself,
                                    // parsed from the entry's HexColor.
                                    tempMetarials[i].SetColor("_ColorDiffuse", newColor);

                                    newColor.a = 0.0f;
                                    r.materials = tempMetarials;
                                }
                                break;

                            case "Custom":
                                if (r.materials[i].name != Custom.name)
                                {
                                    Material[] tempMetarials = r.materials;
                                    tempMetarials[i] = Custom;

                                    //выгрузка скина из папки ресурсов
                                    tempMetarials[i].SetTexture("_Castom_Diffuse", Resources.Load<Texture>("Cars/CustomCarSkin/" + colors.SkinId));
                                    // The texture scale is DefaultSkinTiling times the table
                                    // factor. For example, a tiling of 2 with "customSkin3" gives
                                    // 2 × 0.375 = 0.75 on both axes.
                                    tempMetarials[i].SetTextureScale("_Castom_Diffuse", Vector2.one * GameData.Instance.GameDataBase.GetCarById(CarId).DefaultSkinTiling * TilingFactors[colors.SkinId]);                                    

                                    r.materials = tempMetarials;
                                }
                                break;

                            case "Chameleon":
                                if (r.materials[i].name != ChameleonMaterial.name)
                                {
                                    Material[] tempMetarials = r.materials;
                                    tempMetarials[i] = ChameleonMaterial;
                                    r.materials = tempMetarials;
                                }
                                break;
                        }
                    }

        // BodyMaterial[0] follows the chosen mode even when no renderer slot matched. An
        // unrecognised type string changes nothing.
        switch (type)
        {
            case "Color":
                BodyMaterial[0] = Color;
                break;
            case "Custom":
                BodyMaterial[0] = Custom;
                break;
            case "Chameleon":
                BodyMaterial[0] = ChameleonMaterial;
                break;
        }   

        // The night field is refreshed only when a CubeMapSetter sits on the same GameObject.
        if (gameObject.GetComponent<CubeMapSetter>() != null)
            gameObject.GetComponent<CubeMapSetter>().updateNightField();
    }

    /// <summary>
    /// The index selects an entry in the catalogue's Colors list. A SkinId of exactly "chameleon"
    /// picks the chameleon material, any other non-empty id a custom skin, and a null or empty id
    /// the plain colour.
    /// </summary>
    public void SetStylingColor(int index)
    {
        Colors tempColor = GameData.Instance.GameDataBase.GetCarById(CarId).Colors[index];
        UnityEngine.Color newColor = ColorConverter.HexToColor(tempColor.HexColor);

        if (tempColor.SkinId == "chameleon")        
            SearchBodyAndSwitch("Chameleon", tempColor);        
        else
        {
            if (!String.IsNullOrEmpty(tempColor.SkinId))            
                SearchBodyAndSwitch("Custom", tempColor);            
            else            
                SearchBodyAndSwitch("Color", tempColor);            
        }

        if (gameObject.GetComponent<CubeMapSetter>() != null)
            gameObject.GetComponent<CubeMapSetter>().updateNightField();
    }

    /// <summary>
    /// Applies the colour index saved in the profile, using the same selection rules as
    /// SetStylingColor. It does nothing while ProfileData.Instance is null.
    /// </summary>
    public void SetCurrentColor()
    {
        if (ProfileData.Instance != null)
        {
            int index = ProfileData.Instance.PlayerData.GetCarById(CarId).ColorBodyIndex;
            Colors tempColor = GameData.Instance.GameDataBase.GetCarById(CarId).Colors[index];
            UnityEngine.Color newColor = ColorConverter.HexToColor(tempColor.HexColor);

            if (tempColor.SkinId == "chameleon")
                SearchBodyAndSwitch("Chameleon", tempColor);
            else
            {
                if (!String.IsNullOrEmpty(tempColor.SkinId))                
                    SearchBodyAndSwitch("Custom", tempColor);
                else                
                    SearchBodyAndSwitch("Color", tempColor);
            }

            if (gameObject.GetComponent<CubeMapSetter>() != null)
                gameObject.GetComponent<CubeMapSetter>().updateNightField();
        }
    }

    /// <summary>
    /// Removes the current disks, then puts one instance of the catalogue disk at the given index
    /// on every child of WheelsPivot. Each wheel gets the same disk id.
    /// </summary>
    public void SetDisk(int index)
    {
        DestroyDisks();
        // Transform.Find with a plain name searches direct children only, so WheelsPivot must be
        // an immediate child of this car.
        Transform wheelsPivot = this.transform.Find("WheelsPivot");
        WheelDummy = new Transform[wheelsPivot.childCount];
        CurrentDisks = new GameObject[WheelDummy.Length];

        for (var i = 0; i < WheelDummy.Length; i++)
        {
            WheelDummy[i] = wheelsPivot.GetChild(i);
            string diskId = GameData.Instance.GameDataBase.GetCarById(CarId).Disks[index].Id;
            // Passing false for worldPositionStays keeps the prefab's local position and rotation
            // relative to the wheel dummy, so each disk lands on its wheel.
            CurrentDisks[i] = Instantiate(GameManager.Instance.LoadedOther("Disks/" + diskId), WheelDummy[i], false);
            CurrentDisks[i].tag = "Disks";
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame. The array is cleared at once, so a repeat call
    /// does not destroy the same objects twice.
    /// </summary>
    private void DestroyDisks()
    {
        if (CurrentDisks != null)
            for (var i = 0; i < CurrentDisks.Length; i++)
            {
                Destroy(CurrentDisks[i].gameObject);
            }       

        CurrentDisks = null;
    }
}
