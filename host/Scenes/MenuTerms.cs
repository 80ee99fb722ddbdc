// The menu's terms in the languages the platform controller can pick (English, Polish, French, German, Russian),
// added to the I2 Localization stand-in at boot. The menu's texts carry Localize components with these terms.
using I2.Loc;

namespace Host
{
	public static class MenuTerms
	{
		/// <summary>
		/// The header gives the key column and then five language columns in a fixed order, and
		/// each later row is one term with its five texts in that same order. No value contains a
		/// comma, so each row splits into exactly six fields; a value with a comma would shift the
		/// columns after it unless quoted. Every key passed to UiKit.Term by the menu and message
		/// box builders appears here.
		/// </summary>
		const string Csv =
			"Key,English [en],Polish [pl],French [fr],German [de],Russian [ru]\n" +
			"GUI/menu_title,CRUSH YOUR ENEMIES,ZMIAŻDŻ WROGÓW,ÉCRASE TES ENNEMIS,VERNICHTE DEINE FEINDE,СОКРУШИ ВРАГОВ\n" +
			"GUI/menu_conquer,CONQUER,PODBIJAJ,CONQUÉRIR,EROBERN,ЗАВОЕВАТЬ\n" +
			"GUI/menu_barbaric_duel,BARBARIC DUEL,BARBARZYŃSKI POJEDYNEK,DUEL BARBARE,BARBARENDUELL,ВАРВАРСКАЯ ДУЭЛЬ\n" +
			"GUI/menu_settings,SETTINGS,USTAWIENIA,OPTIONS,EINSTELLUNGEN,НАСТРОЙКИ\n" +
			"GUI/menu_credits,CREDITS,TWÓRCY,CRÉDITS,MITWIRKENDE,АВТОРЫ\n" +
			"GUI/menu_exit,EXIT,WYJŚCIE,QUITTER,BEENDEN,ВЫХОД\n" +
			"GUI/menu_back,BACK,WSTECZ,RETOUR,ZURÜCK,НАЗАД\n" +
			"GUI/menu_reset,RESET PROGRESS,ZRESETUJ POSTĘP,EFFACER LA PROGRESSION,FORTSCHRITT LÖSCHEN,СБРОСИТЬ ПРОГРЕСС\n" +
			"GUI/menu_full_version,GET FULL VERSION,PEŁNA WERSJA,VERSION COMPLÈTE,VOLLVERSION,ПОЛНАЯ ВЕРСИЯ\n" +
			"GUI/menu_choose_campaign,CHOOSE A CAMPAIGN,WYBIERZ KAMPANIĘ,CHOISIS UNE CAMPAGNE,WÄHLE EINE KAMPAGNE,ВЫБЕРИ КАМПАНИЮ\n" +
			"GUI/menu_sound_effects,SOUND EFFECTS,EFEKTY DŹWIĘKOWE,EFFETS SONORES,SOUNDEFFEKTE,ЗВУКОВЫЕ ЭФФЕКТЫ\n" +
			"GUI/menu_music,MUSIC,MUZYKA,MUSIQUE,MUSIK,МУЗЫКА\n" +
			"GUI/menu_hints,HINTS,PODPOWIEDZI,ASTUCES,TIPPS,ПОДСКАЗКИ\n" +
			"GUI/menu_fullscreen,FULLSCREEN,PEŁNY EKRAN,PLEIN ÉCRAN,VOLLBILD,ПОЛНЫЙ ЭКРАН\n" +
			"GUI/menu_controls,CONTROLS,STEROWANIE,COMMANDES,STEUERUNG,УПРАВЛЕНИЕ\n" +
			"GUI/yes,YES,TAK,OUI,JA,ДА\n" +
			"GUI/no,NO,NIE,NON,NEIN,НЕТ\n" +
			"GUI/menu_exit_question,Do you really want to quit the game?,Czy na pewno chcesz wyjść z gry?,Veux-tu vraiment quitter le jeu ?,Willst du das Spiel wirklich beenden?,Вы действительно хотите выйти из игры?\n";

		/// <summary>
		/// Set before the load and never cleared, so LoadCSV runs at most once even if Load is
		/// called again. If that call throws, later calls still return without retrying.
		/// </summary>
		static bool Loaded;

		public static void Load()
		{
			if (Loaded)
				return;
			Loaded = true;
			LocalizationManager.LoadCSV(Csv);
		}
	}
}
