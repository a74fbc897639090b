/*
 * Chooses a UI language, loads that language's translation JSON from Resources into a Translations
 * object, and looks up strings in it by field name. The language property keeps its value in
 * PlayerPrefs under "Language". If nothing is stored when it is first read, it picks a value from
 * the device's system language and saves it. Awake calls SetLanguage with the current language;
 * SetLanguage loads "DB/Translations/<language>" with JsonUtility and raises onLanguageUpdated so
 * listeners can refresh. Get reads Translations' public fields by reflection, so a key must match
 * a field name exactly.
 */
using System;
using System.Reflection;
using UnityEngine;

public class Localizator : MonoBehaviour 
{
	/// <summary>
	/// Stays null until SetLanguage has run. A Get call before then lands in the catch and returns
	/// the key itself.
	/// </summary>
	public static Translations translations { get; private set; }

	/// <summary>
	/// Reading this property can write to PlayerPrefs. The stored value is an int cast to Language,
	/// so reordering the enum changes the meaning of values already saved on devices.
	/// </summary>
	public static Language language
	{
		get
		{
		    if (!PlayerPrefs.HasKey("Language"))
		    {
		        // Detection happens only while no value is stored; after that the saved choice
		        // wins, even if the system language changes. Traditional and generic Chinese both
		        // map to zhT, Spanish and Portuguese map to esEU and ptEU, and any unlisted
		        // language falls back to en.
		        switch (Application.systemLanguage)
                {
#pragma warning disable 618
                    case SystemLanguage.Russian:
                        language = Language.ru;
                        break;
                    case SystemLanguage.ChineseTraditional:
                    case SystemLanguage.Chinese:
                        language = Language.zhT;
                        break;
                    case SystemLanguage.ChineseSimplified:
                        language = Language.zhS;
                        break;
                    case SystemLanguage.German:
                        language = Language.de;
                        break;
                    case SystemLanguage.Spanish:
                        language = Language.esEU;
                        break;
                    case SystemLanguage.French:
                        language = Language.fr;
                        break;
                    case SystemLanguage.Portuguese:
                        language = Language.ptEU;
                        break;
                    case SystemLanguage.Japanese:
                        language = Language.ja;
                        break;
                    case SystemLanguage.Korean:
                        language = Language.ko;
                        break;
                    case SystemLanguage.Turkish:
                        language = Language.tr;
                        break;
                    case SystemLanguage.Thai:
                        language = Language.th;
                        break;
#pragma warning restore 618
                    default:
                        language = Language.en;
                        break;
                }
		    }

		    return (Language) PlayerPrefs.GetInt("Language");
		}
		// Private, so only SetLanguage and the detection in the getter write the stored language.
		private set { PlayerPrefs.SetInt("Language", (int)value); }
	}

	void Awake()
	{
		initialize();
	}

	void initialize()
    {
        // The getter may store the detected language first; SetLanguage then stores it again,
        // loads the file and raises the event. Every Localizator Awake reloads the file.
        SetLanguage(language);
	}

	/// <summary>
	/// Returns the field's text, or the key itself when there is no such field, when the value is
	/// null or empty, or when any exception occurs. Get("garage") gives the loaded text, while
	/// Get("no_such_key") returns "no_such_key". Field lookup is exact and case-sensitive.
	/// </summary>
	public static string Get(string key)
	{
		string value = key;
		try {
			if (translations.GetType().GetField(key) != null)
			{
				FieldInfo info = translations.GetType().GetField(key);
				// A value that is not a string becomes null here and then falls back to the key.
				value = info.GetValue(translations) as string;
				if (string.IsNullOrEmpty(value)) value = key;
				return value;
			}
		}
		catch(Exception ex)
		{
			
		}
        
		return value;
	}


	/// <summary>
	/// Raised after every SetLanguage, including the one from Awake. It is invoked only when it has
	/// subscribers, and handlers run in the order they subscribed.
	/// </summary>
	public static event System.Action onLanguageUpdated;

	public static void SetLanguage(Language newLanguage) 
	{
		language = newLanguage;
		// The resource name comes from the enum name, so each Language value needs an asset with
		// exactly that name: Language.ru loads DB/Translations/ru.
		string languageString = "DB/Translations/" + language.ToString();
		Debug.Log("Set language: " + languageString);
		string loadData = (Resources.Load(languageString) as TextAsset).text;
        // A new Translations object replaces the old one. JsonUtility fills only the fields whose
        // names appear as keys in the file; fields missing from the file stay null, and Get turns
        // them into their keys.
        translations = JsonUtility.FromJson<Translations>(loadData);

        if (onLanguageUpdated != null)
			onLanguageUpdated();
	}
}

/// <summary>
/// A flat set of public string fields, one per UI text. Each field's name is both its key in the
/// translation JSON and the key passed to Localizator.Get, so renaming a field needs the same
/// change in every language file and at every call site that uses that key.
/// </summary>
public class Translations
{
    /// <summary>
    /// If a language file leaves out one of these fields, the field stays null after loading, and
    /// Get then returns the raw key, such as "garage", instead of empty text.
    /// </summary>
    public string garage;
	public string castom;
	public string go;
	public string upgrade;
	public string autoshop;
    public string loading;
    
    /// <summary>
    /// These are fixed names, not a pattern. A key built as "rent_for_" + 7 + "_races" matches no
    /// field, and Get returns that built string unchanged.
    /// </summary>
    public string rent_for_5_races;
    public string rent_for_10_races;

    public string buy;
    public string upgrade_button;
	public string upgrade_motor;
	public string upgrade_suspension;
	public string upgrade_wheels;
	public string upgrade_mass;
	public string upgrade_turbo;
	public string upgrade_accelerate;
	public string upgrade_maxspeed;
    public string upgrade_clutch;


    public string money;
	public string gold;
	public string purchased;
	public string in_rent;
	public string does_not_purchased;
	public string rent_current_of_max;
	public string races_left;

	public string yes;
	public string no;
    public string ok;

    /// <summary>
    /// Only Russian and English have their own label fields here. The other languages the getter
    /// can choose exist as Language values only, not as fields.
    /// </summary>
    public string settings_graphics;
	public string settings_graphics_level;
	public string settings_graphics_level_low;
	public string settings_graphics_level_medium;
	public string settings_graphics_level_high;
	public string settings_music_volume;
	public string settings_sounds_volume;
	public string settings_language;
	public string settings_language_russian;
	public string settings_language_english;

    public string gamemode_drift_menu;
    public string gamemode_time_menu;
    public string gamemode_drift;
	public string gamemode_drift_desc;
	public string gamemode_time;
	public string gamemode_time_desc;
	public string gamemode_league;
	public string gamemode_league_desc;
	public string gamemode_bet;
	public string gamemode_bet_desc;
	public string gamemode_bet_time;
	public string gamemode_bet_time_desc;
	public string gamemode_bet_drift;
	public string gamemode_bet_drift_desc;
    public string gamemode_campain;

    public string ingame_combo;
    public string ingame_do_combo;
	public string ingame_drift_canceled;
	public string ingame_laps;
	public string ingame_totalscore_numb;
	public string ingame_km_per_h;
	public string ingame_current_time;
	public string ingame_score;
	public string ingame_max_time;
	public string ingame_time;
    public string ingame_result;
    public string ingame_header_place;
    public string ingame_header_name;
    public string ingame_header_score;

    public string ingame_reward;
	public string ingame_in_garage;
	public string ingame_restart;
	public string ingame_drift_reward;
	public string ingame_time_reward;
	public string ingame_go;
	public string ingame_finish;
	public string ingame_pause;
	public string ingame_continue;

	/// <summary>
	/// trace_SF here and Track_SF further down are two separate fields. Because the lookup matches
	/// the whole name and its case, each must be filled under its own key in every file.
	/// </summary>
	public string trace_standart;
	public string trace_reverse;
	public string trace_Stadium;
	public string trace_Docks;
	public string trace_Oceanarium;
	public string trace_Constuction;

    public string purchase_TraceMessage;

    public string tip_1;
    public string tip_2;

    public string level_reward_title;
    public string auto_available;
    public string auto_not_available;
    
    public string daily_take;
    public string daily_take_2;
    public string daily_watch_video;
    public string daily_pickup;
    public string daily_pickuped;
    public string daily_missed;
    public string daily_day;
    public string daily_forever;
    public string daily_for_x_races;
    public string daily_for_y_races;
    public string leaderboard_double_reward;

    public string adv_reward_time;
    public string adv_reward_silver;
    public string adv_reward_gold;
    public string adv_reward_watch_video;
    public string adv_reward_next;

    public string level_is_required;
    public string car_is_purchased;
    public string rent_current;

    public string motor_level;
    public string wheels_level;
    public string turbo_level;
    public string susponsion_level;
    public string mass_level;

    public string not_enough_money;
    public string close;

    public string leaderboard_mode;
    public string leaderboard_map;
    public string loading_standart;
    public string loading_reverse;
    public string bonus;
    public string discount;
    public string best_offer;
    public string gamemode_commingsoon;
    public string purchase_disable_adv;
    public string upgrade_timer;
    public string upgrade_skip;
    public string upgrade_time_left;

    public string offer_title;
    public string offer_time;
    public string offer_sale;

    public string settings_input;
    public string settings_gyro;
    public string settings_buttons;
    public string settings;
    public string settings_common;
    public string settings_smoke;

    public string first_purchase_bonus;

    public string bet_reward;
    public string bet_choose_value;
    public string bet_reward_value;
    public string bet_win;
    public string bet_defeat;
    public string bet_look_for_new_opponent;
    public string opponent_not_found;
    public string update_is_required;
    public string go_to_googleplay;

    public string ingame_you;
    public string ingame_opponent;
    public string gamemode_bet_time_gold;
    public string gamemode_bet_drift_gold;

    /// <summary>
    /// A numbered series like this can be read by building the key: "congrats_" + 3 gives
    /// congrats_3. A number above 10 matches no field, so Get returns the built string itself.
    /// </summary>
    public string congrats_1;
    public string congrats_2;
    public string congrats_3;
    public string congrats_4;
    public string congrats_5;
    public string congrats_6;
    public string congrats_7;
    public string congrats_8;
    public string congrats_9;
    public string congrats_10;
    public string to_next_reward;

    public string track;
    public string bet_upgrade_car;
    public string Disks;
    public string Disk_Colors;
    public string Car_colors;
    public string Languages;
    public string brief_next;
    /// <summary>
    /// The second number has gaps. Brief_1 runs to _3, but Brief_2 has only _1, so "Brief_2_2"
    /// finds no field and comes back unchanged from Get.
    /// </summary>
    public string Brief_1_1;
    public string Brief_1_2;
    public string Brief_1_3;
    public string Brief_2_1;
    public string Brief_3_1;
    public string Brief_3_2;
    public string Brief_4_1;
    public string Brief_4_2;
    public string Brief_5_1;
    public string Brief_6_1;
    public string Brief_7_1;
    public string Brief_8_1;
    public string Brief_9_1;
    public string Brief_10_1;
    public string Brief_11_1;
    public string Brief_12_1;
    public string Brief_13_1;
    public string Brief_14_1;
    public string Brief_15_1;
    public string Brief_16_1;

    /// <summary>
    /// Both the RestartMessage and CompleteMessage series run from 1 to 9. A tenth index has no
    /// field and returns its key.
    /// </summary>
    public string RestartMessage_1;
    public string RestartMessage_2;
    public string RestartMessage_3;
    public string RestartMessage_4;
    public string RestartMessage_5;
    public string RestartMessage_6;
    public string RestartMessage_7;
    public string RestartMessage_8;
    public string RestartMessage_9;

    public string CompleteMessage_1;
    public string CompleteMessage_2;
    public string CompleteMessage_3;
    public string CompleteMessage_4;
    public string CompleteMessage_5;
    public string CompleteMessage_6;
    public string CompleteMessage_7;
    public string CompleteMessage_8;
    public string CompleteMessage_9;
    /// <summary>
    /// Free here and free further down are distinct fields, because reflection lookup is
    /// case-sensitive. Get("Free") and Get("free") can return different texts.
    /// </summary>
    public string Free;
    public string best_results;
    public string best_combo;
    public string best_drift;
    public string best_time;
    
    public string max_level_upgrade;
    public string offer_popup_title;
    public string offer_popup_button_purchase;
    public string open_bank;
    public string benefit;
    public string internet_is_required;

    public string map_selection_upgrade_tip;
    public string map_selection_fuel_consumption;
    public string map_selection_reward;
    public string map_selection_take_first_place;
    public string map_selection_max_upgrade;
    public string map_selection_track_level;

    public string fuel;
    public string fuel_restore;
    public string fuel_next_fuel_after;
    public string fuel_reduce_waiting;
    public string fuel_restore_full_tank;

    public string upgrade_level_pro;

    public string starter_pack;
    public string advanced_pack;
    public string pro_pack;
    public string special_offer;

    public string settings_graphic_warning;

    /// <summary>
    /// Chapter names cover chapters 1 to 20. A name built for chapter 21 the same way finds no
    /// field and returns the key.
    /// </summary>
    public string campain_chapter;
    public string campain_name_chapter_1;
    public string campain_name_chapter_2;
    public string campain_name_chapter_3;
    public string campain_name_chapter_4;
    public string campain_name_chapter_5;
    public string campain_name_chapter_6;
    public string campain_name_chapter_7;
    public string campain_name_chapter_8;
    public string campain_name_chapter_9;
    public string campain_name_chapter_10;
    public string campain_name_chapter_11;
    public string campain_name_chapter_12;
    public string campain_name_chapter_13;
    public string campain_name_chapter_14;
    public string campain_name_chapter_15;
    public string campain_name_chapter_16;
    public string campain_name_chapter_17;
    public string campain_name_chapter_18;
    public string campain_name_chapter_19;
    public string campain_name_chapter_20;
    public string campain_chapter_reward_info;
    public string campain_chapter_congratulate;
    
    public string car_unlocked;

    public string gamemode_training_drift;
    public string gamemode_training_time;
    public string gamemode_single;
    public string gamemode_multiplayer;
    public string unlockCar;
    public string l_briefingQuest;
    public string l_cupsQuest;
    public string campain_mission;
    public string campain_time;
    public string campain_cards;
    public string campain_checkpoints;
    public string campain_endless;

    public string is_chapter_required;
    public string is_chapter_required_stat;
    public string is_daily_required;
    public string is_daily_required_stat;
    public string fuel_full_tank;

    public string ingame_in_map;
    public string drift_score;
    public string time_score;

    public string free;

    public string social;
    public string google_play;
    public string connect;
    public string disconnect;
    public string leaderboard;
    public string leaderboard_tracks;
    public string leaderboard_modes;
    public string leaderboard_place;
    public string leaderboard_car;
    public string leaderboard_username;
    public string leaderboard_score;
    public string google_play_warning;

    public string days;
    public string premium;
    public string prem_desc;
    public string rate_funthisgame;
    public string rate_ratethisgame;
    public string rate_rate;

    public string read_external_storage_is_required;
    public string exit;
    public string go_to_settings;
    public string ingame_reward_premium;

    public string get_premium;
    public string trace_SF;
    public string get_next_level_detail;
    public string new_level;

    public string notification_full_fuel_tank;
    public string notification_daily_bonus_is_ready;
    public string notification_first_comeback;
    public string notification_second_comeback;
    public string notification_title;

    public string chest_classic;
    public string chest_premium;
    public string chest_super_premium;
    public string chest_rewards;
    public string chest_purchase;
    public string chest_take;
    public string car_detail;
    public string collected_details;
    public string details_tip;
    public string tournament_reward;
    public string buy_card;
    public string not_enough_details;
    public string open_chests;
    
    public string go_to_tournament;

    /// <summary>
    /// Leagues run from 1 to 13. A league number outside that range produces a key with no matching
    /// field.
    /// </summary>
    public string league_1;
    public string league_2;
    public string league_3;
    public string league_4;
    public string league_5;
    public string league_6;
    public string league_7;
    public string league_8;
    public string league_9;
    public string league_10;
    public string league_11;
    public string league_12;
    public string league_13;
    public string hours;
    public string tournament_leaderboard_reward_tip;
    public string season_rewards;
    public string season_end_timer;
    public string tournament;
    public string choose_card;
    public string it_is_your_chose;
    public string open_more;
    public string season_number;
    public string season_name;
    public string season_parthnership;
    public string season_best_players;
    public string season_daily_quests;
    public string season_update_after;
    public string quest_goal;
    public string season_quest_count_to_goal;
    public string season_quest_next_trigger;
    public string season_quest_goal;
    public string refresh_quests;
    public string garage_cases;
    public string rank;
    public string login_is_required;
    public string weekend_offer_description;
    public string purchase_bonus;
    public string winter_pack;
    public string trace_Serpantine;
    public string Track_SF;
    public string copy;
    public string your_id;
    public string no_ads;
    public string notification_title_ios;
    public string contract_fuel;
    public string contracts;
    public string contract_cars_to_contract;
    public string contract_all_cars;
    public string contract_goal;
    public string contract_chanse;
    public string contract_switch;
    public string contract_start;
    /// <summary>
    /// Declaration order has no effect. JsonUtility and GetField both match by name, so attention2
    /// coming before attention1, or any regrouping of fields, needs no change in the files.
    /// </summary>
    public string contract_attention2;
    public string contract_attention1;
    public string contract_car_last;
    public string contract_car_in_progress;
    /// <summary>
    /// Contract ids and briefings come in pairs sharing the same number, from 1 to 10. An eleventh
    /// contract would need both fields added.
    /// </summary>
    public string contract_id1;
    public string contract_briefing1;
    public string contract_id2;
    public string contract_briefing2;
    public string contract_id3;
    public string contract_briefing3;
    public string contract_id4;
    public string contract_briefing4;
    public string contract_id5;
    public string contract_briefing5;
    public string contract_id6;
    public string contract_briefing6;
    public string contract_id7;
    public string contract_briefing7;
    public string contract_id8;
    public string contract_briefing8;
    public string contract_id9;
    public string contract_briefing9;
    public string contract_id10;
    public string contract_briefing10;
    public string contract_in_progress;
    public string premium_advantages;
    public string car;
    public string details_tip_upgrades;
    public string upgrade_reduce_waiting;
    public string contract_time_remaining;
    public string contract_car_choise;
    public string contract_available;
    public string contract_complete;
    public string after;
    public string go_to_career;
    public string contract_lose;
    public string contracts_skip;
    public string minutes;
    public string cars_is_required;
    public string combo_score;
    public string speed_score;
    public string opposite_score;
    public string speed;
    public string distance;
    public string overtakes;
    public string speed_bonus_title;
    public string opposite_bonus_title;
    public string your_score;
    public string adv_cash_bonus;
    public string second_direction;
    public string gamemode_endless;
    public string save_me_continue;
    public string crash;
    public string time_is_over;
    public string results;
    public string fps30;
    public string track_day;
    public string track_night;
    public string track_rain;
    public string track_evening;
    public string track_after_rain;
    public string track_desert;
    public string track_desert_storm;
    public string premium_2_body;
    public string premium_3_body;
    public string forever;
    public string upgrade_details_tip;
    public string details_number;
    public string unlock_popup_title_track;
    public string unlock_popup_title_car;
    public string unlock_popup_title_mode;
    public string unlock_popup_only_key;
    public string unlock_popup_gold;
    public string unlock_popup_cash;
    public string key_number;
    public string key;
    public string key_description;
    public string new_record;
    /// <summary>
    /// These three use the prefix "setting_", while earlier fields use "settings_". Requesting
    /// "settings_autoGas" finds no field and returns that string as it is.
    /// </summary>
    public string setting_autoGas;
    public string setting_leftHand;
    public string setting_steering_input;
    public string button_changes;
    public string main_endless_second_direction;
    public string player;
    /// <summary>
    /// Adding a new text means adding a public string field here and the same key to each language
    /// file. Without the field, JsonUtility ignores the key in the file and Get returns the key
    /// itself.
    /// </summary>
    public string active_premium;
}
