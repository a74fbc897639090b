/*
 * Drives the campaign flow through the game's own UI: each test starts the game, builds the map
 * with CampaignMap, presses quest and popup buttons, runs frames until the expected scene is
 * active, then checks fuel, currency, cups and per-quest reward flags. Play picks a quest and
 * waits for the race scene. Finish gives a ScoreManager a RaceResult and activates a CompainFinish
 * panel, waiting until its buttons become interactable. Slots and Part use reflection to fill
 * empty arrays and null component fields, so panels find objects where a prefab would hold them.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 29 (campaign map and mission) and 30 (campaign finish).</summary>
public class CampaignTests : World
{
    /// <summary>
    /// Progress record of one quest in one chapter, both zero-based: Progress(0, 1) is the first
    /// chapter's second mission.
    /// </summary>
    static ProfileQuestData Progress(int chapter, int quest) => Player.CarrerProgress.Chapters[chapter].QuestData[quest];

    [Fact]
    public void QuestOkSpendsOneFuelConfiguresTheRaceAndLoadsIt()
    {
        StartGame();
        // Without this flag, LockedChaptersAndQuestsCannotBeEntered shows quest 1's popup staying
        // closed; taking quest 0's first cup is what lets quest 1 open below.
        Progress(0, 0).ApplyRewarded[0] = true;
        var map = CampaignMap();
        int fuel = Player.FuelCount;

        Click(QuestButton(map, 1));
        Click(map.QuestPopUp.Back);
        Click(QuestButton(map, 0));
        // A taken cup shows a plain white image, and a cup not yet taken is dimmed to alpha 0.3.
        Assert.Equal(Color.white, map.QuestPopUp.Cups[0].cupsImage.color);
        Assert.Equal(0.3f, map.QuestPopUp.Cups[1].cupsImage.color.a);
        Click(map.QuestPopUp.Back);
        Click(QuestButton(map, 1));
        Click(map.QuestPopUp.Ok);
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE);

        // One fuel is spent, and quest index 1 is expected to set up a Checkpoint race on the
        // Night track with checkpoints at 1000, 2000 and 3000, trace id 2 and LastTraceType saved
        // as 0.
        Assert.Equal(fuel - 1, Player.FuelCount);
        Assert.Equal(1, CampainManager.Instance.CurrentQuest);
        Assert.True(CampainManager.Instance.IsACampain);
        Assert.Equal(GameType.Checkpoint, RaceManager.Config.GameType);
        Assert.Equal(TrackType.Night, RaceManager.Config.Track);
        Assert.Equal(new float[] { 1000, 2000, 3000 }, RaceManager.CheckPointData.CheckPointDistance);
        Assert.Equal(2, GameManager.Instance.CurrentTraceId);
        Assert.Equal(0, PlayerPrefs.GetInt("LastTraceType", -1));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LockedChaptersAndQuestsCannotBeEntered()
    {
        StartGame();
        var map = CampaignMap();

        // With no cups, the right arrow shows its lock and Next stays hidden.
        Assert.True(map.LockRightArrow.activeSelf);
        Assert.False(map.Next.gameObject.activeSelf);
        Click(QuestButton(map, 1));
        Assert.False(map.QuestPopUp.Background.activeSelf);

        // Enough cups opens the next chapter's map, but its first quest waits for the chapter before.
        Player.CarrerProgress.CupsCount = 3;
        // Turning the map off and on again runs its disable and enable steps, so it sees the
        // raised cup count before Next is clicked.
        map.gameObject.SetActive(false);
        map.gameObject.SetActive(true);
        Click(map.Next);
        Assert.Equal(1, CampainManager.Instance.CurrentChapter);
        Click(QuestButton(map, 0));
        Assert.False(map.QuestPopUp.Background.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OkWithoutFuelOpensTheFuelShopAndStartsNothing()
    {
        StartGame();
        var map = CampaignMap();
        // With zero fuel, Ok must start nothing: after 60 frames fuel is still 0, the garage scene
        // is still active and the FuelPanel reports IsShow.
        Player.FuelCount = 0;

        Click(QuestButton(map, 0));
        Click(map.QuestPopUp.Ok);
        Engine.Frames(60);

        Assert.Equal(0, Player.FuelCount);
        Assert.Equal(Loader.GARAGE_SCENE, SceneManager.GetActiveScene().name);
        Assert.True(UnityEngine.Object.FindObjectOfType<FuelPanel>().IsShow);
    }

    [Fact]
    public void FinishPaysEachReachedCupConsumesTheRentAndNextOpensTheNextBriefing()
    {
        StartGame();
        Player.PlayerLevel = 3;
        var rent = Player.CarsFixed["car_3"];
        // Rents car_3 and makes it current, so the finish below can be checked to move
        // CurrentIndexRent to 1.
        rent.UpdateRentData(RentType.RENT, 2);
        Player.IdCurrentCar = 3;
        int silver = Player.PlayerSilver;
        Play(CampaignMap(), 0);

        // A result of 2500 reaches two cups: ApplyRewarded becomes {true, true, false}, CupsCount
        // goes to 2, silver rises by 3000 and exp is 150.
        var finish = Finish(new RaceResult(2500, 0, 0, 0, 0, 0));

        Assert.Equal(silver + 3000, Player.PlayerSilver);
        Assert.Equal(150, Player.PlayerExp);
        Assert.Equal(2, Player.CarrerProgress.CupsCount);
        Assert.Equal(new[] { true, true, false }, Progress(0, 0).ApplyRewarded);
        Assert.Equal(1, rent.CurrentIndexRent);
        // The saved profile JSON must already hold the new cup count by the time the buttons are
        // interactable.
        Assert.Contains("\"CupsCount\":2", PlayerPrefs.GetString("ProfileDataV2"));
        Assert.Equal(Localizator.Get("brief_next"), finish.NextButtonText.text);

        // Next leads back to the garage, where the map opens quest index 1 with its popup shown
        // and named as mission 2.
        Click(finish.Next);
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.GARAGE_SCENE);
        var map = CampaignMap();
        Assert.Equal(1, CampainManager.Instance.CurrentQuest);
        Assert.True(map.QuestPopUp.Background.activeSelf);
        Assert.Equal(Localizator.Get("campain_mission") + " 2", map.QuestPopUp.NameQuest.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ReplayPaysOnlyNewlyReachedCupsAndRestartSpendsFuel()
    {
        StartGame();
        Player.PlayerLevel = 3;
        // Cups 0 and 1 are already taken and counted, so a 3000 result adds only the third: silver
        // stays the same, gold rises by 10 and CupsCount goes from 2 to 3.
        Progress(0, 0).ApplyRewarded[0] = Progress(0, 0).ApplyRewarded[1] = true;
        Player.CarrerProgress.CupsCount = 2;
        int silver = Player.PlayerSilver, gold = Player.PlayerGold;
        Play(CampaignMap(), 0);
        // Read after Play has spent its fuel, so only the restart's spending is measured.
        int fuel = Player.FuelCount;

        var finish = Finish(new RaceResult(3000, 0, 0, 0, 0, 0));

        Assert.Equal(silver, Player.PlayerSilver);
        Assert.Equal(gold + 10, Player.PlayerGold);
        Assert.Equal(3, Player.CarrerProgress.CupsCount);
        // Here Next offers a restart. Clicking it spends one fuel and goes through the loading
        // scene back to the track.
        Assert.Equal(Localizator.Get("ingame_restart"), finish.NextButtonText.text);
        Click(finish.Next);
        Assert.Equal(fuel - 1, Player.FuelCount);
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.LOADING_SCENE);
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE);
    }

    [Fact]
    public void LastQuestPaysTheChapterRewardOnce()
    {
        StartGame();
        Player.PlayerLevel = 3;
        // Quest 0 is fully taken and counted, so winning quest 1 can pay the chapter reward.
        Progress(0, 0).ApplyRewarded = new[] { true, true, true };
        Player.CarrerProgress.CupsCount = 3;
        int gold = Player.PlayerGold;
        Play(CampaignMap(), 1);

        // All three cups are reached: gold rises by 65 in all, the chapter's flag is set and
        // IsShowReward is true.
        Finish(new RaceResult(0, 0, 0, 0, 0, 3));
        Assert.Equal(gold + 15 + 50, Player.PlayerGold);
        Assert.True(Player.CarrerProgress.Chapters[0].ApplyRewarded);
        Assert.True(CampainManager.Instance.IsShowReward);

        // Restarted from the finish screen and won again: nothing more.
        Finish(new RaceResult(0, 0, 0, 0, 0, 3));
        // A second win adds no gold, although CupsCount goes on from 3 to 6.
        Assert.Equal(gold + 65, Player.PlayerGold);
        Assert.Equal(6, Player.CarrerProgress.CupsCount);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWonMissionOfALaterChapterOffersTheNextOne()
    {
        StartGame();
        Player.PlayerLevel = 3;
        // Both quests of chapter 0 are fully taken, its reward is paid and there are 6 cups, so
        // Next on the map moves to chapter 1 before Play.
        for (int quest = 0; quest < 2; quest++) Progress(0, quest).ApplyRewarded = new[] { true, true, true };
        Player.CarrerProgress.Chapters[0].ApplyRewarded = true;
        Player.CarrerProgress.CupsCount = 6;
        var map = CampaignMap();
        Click(map.Next);
        Play(map, 0);

        // Large values in every field, so that every cup is reached.
        var finish = Finish(new RaceResult(100000, 100000, 100, 100, 100, 10));
        Assert.Equal(1, CampainManager.Instance.CurrentChapter);
        Assert.Equal(Localizator.Get("brief_next"), finish.NextButtonText.text);
        Click(finish.Next);
        Assert.Equal(1, CampainManager.Instance.CurrentQuest);

        // The chapter's last mission, won with the cups for the next chapter, offers that chapter.
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.GARAGE_SCENE);
        Play(CampaignMap(), 1);
        finish = Finish(new RaceResult(100000, 100000, 100, 100, 100, 10));
        Assert.Equal(Localizator.Get("brief_next"), finish.NextButtonText.text);
        Click(finish.Next);
        Assert.Equal(2, CampainManager.Instance.CurrentChapter);
        Assert.Equal(0, CampainManager.Instance.CurrentQuest);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Each quest slot is a dummy RectTransform, and the button is read from its last child, where
    /// the map is expected to place the CampainQuest[Button] copy. A slot with no children makes
    /// GetChild(-1) throw.
    /// </summary>
    static Button QuestButton(UICampainController map, int quest)
    {
        var slot = map.QuestPanel.dummy[quest];
        return slot.GetChild(slot.childCount - 1).GetComponent<Button>();
    }

    /// <summary>Chooses the quest on the map, presses Ok and runs until its race scene is loaded.</summary>
    static void Play(UICampainController map, int quest)
    {
        Click(QuestButton(map, quest));
        Click(map.QuestPopUp.Ok);
        RunUntil(() => SceneManager.GetActiveScene().name == Loader.TRACK1_SCENE);
        Add<Loader>();
    }

    /// <summary>The race's end as the finish panel reads it (its score manager holding the result), then the panel that
    /// FinishUICreator instantiates, run until it has paid and saved.</summary>
    static CompainFinish Finish(RaceResult result)
    {
        // Reuses the race scene's ScoreManager when one exists; otherwise a new one is added to
        // carry the result.
        var race = UnityEngine.Object.FindObjectOfType<ScoreManager>() ?? Add<ScoreManager>();
        race.enabled = false;
        race.result = result;
        // Created inactive so that Slots fills its arrays before activation starts it. One frame
        // then runs the panel, and the wait ends once ButtonGroups is interactable.
        var finish = Inactive<CompainFinish>();
        Slots(finish, 3);
        finish.gameObject.SetActive(true);
        Engine.Frames(1);
        RunUntil(() => finish.ButtonGroups.interactable);
        return finish;
    }

    /// <summary>The map's panel as its prefab holds it, and the garage scene's objects that open it and that it calls;
    /// the garage opens the map (its campaign button, or at once when the player comes back from a campaign race).</summary>
    static UICampainController CampaignMap()
    {
        // Template for the quest button: a Button with an Image, child Text, Image and RawImage,
        // and a Cups child with three Images, registered under the path the map loads.
        var button = new GameObject("CampainQuest[Button]", typeof(Button), typeof(Image));
        Resources.Register("UI/CampainQuest[Button]", button);
        Add<Text>().transform.SetParent(button.transform);
        Add<Image>().transform.SetParent(button.transform);
        Add<RawImage>().transform.SetParent(button.transform);
        var cups = new GameObject("Cups");
        cups.transform.SetParent(button.transform);
        for (int i = 0; i < 3; i++) Add<Image>().transform.SetParent(cups.transform);

        var panel = new GameObject("Panel[Campain]", typeof(RectTransform));
        Resources.Register("Campain/Panel[Campain]", panel);
        var map = panel.AddComponent<UICampainController>();
        map.MaskTransformer = new GameObject("Mask", typeof(RectTransform)).AddComponent<MenuMaskTransformer>();
        map.MaskTransformer.MaskScript = Add<UnityEngine.UI.Extensions.SoftMaskScript>();
        map.MaskTransformer.MaskScript.target = new System.Collections.Generic.List<Graphic> { Add<Image>() };
        // Sets the private _rewardInfo field by name.
        Set(map, "_rewardInfo", Add<RewardInfo>());
        map.QuestPanel = new QuestPanel { Panel = Add<Image>().gameObject, dummy = Enumerable.Range(0, 3).Select(i => Add<RectTransform>()).ToArray() };
        // Five schemes, each covering the chapter with its own index and three empty quest
        // positions.
        map.Scheme = Enumerable.Range(0, 5).Select(i => new Scheme { dummy = new Vector2[3], ChapterSheme = new[] { i } }).ToArray();
        map.Active_InActiveCup = new[] { Add<Image>().sprite, Add<Image>().sprite };
        Slots(map.QuestPopUp, 3);
        // Hidden at first, so tests can tell whether a quest click opened it.
        map.QuestPopUp.Background.SetActive(false);

        Add<TournamentController>();
        Add<Loader>();
        Ui<FuelPanel>();
        var garage = Inactive<UIPanelController>();
        // Each garage counter gets a Text named by its ID before the garage is activated.
        foreach (var counter in garage.GarageCounters) counter.body = Add<Text>(counter.ID);
        garage.PanelBars = Add<RectTransform>("PanelBars");
        garage.gameObject.SetActive(true);
        // Inside a campaign the garage opens the map by itself, so GoToCampain is run only outside
        // one.
        if (!CampainManager.Instance.IsACampain) Engine.Run(garage.GoToCampain);
        return UnityEngine.Object.FindObjectOfType<UICampainController>();
    }

    /// <summary>Fills a prefab part's empty slot arrays (components or [Serializable] parts) with n new ones, and its unset UI fields.</summary>
    static void Slots(object o, int n)
    {
        foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            // A part is a [Serializable] class from the game's assembly (the one holding
            // CupsPanel), filled by recursion instead of being given a GameObject.
            bool part = t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(CupsPanel).Assembly;
            // Only empty arrays are filled. A null array fails the Length == 0 test and is left
            // null, and so is a non-empty one.
            if (f.FieldType.IsArray && (f.GetValue(o) as Array)?.Length == 0 && (part || typeof(Component).IsAssignableFrom(t)))
            {
                var slots = Array.CreateInstance(t, n);
                // Each component slot gets its own GameObject named after the field plus its
                // index, for example Cups0, Cups1, Cups2.
                for (int i = 0; i < n; i++) slots.SetValue(part ? Part(t, n) : new GameObject(f.Name + i).AddComponent(t), i);
                f.SetValue(o, slots);
            }
            else if (!f.FieldType.IsArray && typeof(Component).IsAssignableFrom(t) && !(o is Component) && f.GetValue(o) == null)
                f.SetValue(o, new GameObject(f.Name).AddComponent(t));
        }
    }

    /// <summary>
    /// Builds a part with its parameterless constructor and fills its own slots with the same count
    /// n.
    /// </summary>
    static object Part(Type t, int n)
    {
        var part = Activator.CreateInstance(t);
        Slots(part, n);
        return part;
    }
}
