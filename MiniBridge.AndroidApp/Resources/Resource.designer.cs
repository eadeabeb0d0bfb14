//------------------------------------------------------------------------------
// Resource.designer.cs
//
// The resource ids of the files under Resources/: one constant per file in drawable/,
// layout/ and raw/ (named without the extension) and per string in values/strings.xml
// (values-iw/strings.xml holds the same names). Kept in the repository, as Xamarin
// projects keep it; a resource added under Resources/ needs its id added here.
//------------------------------------------------------------------------------

namespace MiniBridge.AndroidApp
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int ClubsTransparent = 0x7f020000;
			public const int DiamondTransparent = 0x7f020001;
			public const int HeartTransparent = 0x7f020002;
			public const int SpadesTransparent = 0x7f020003;
			public const int ic_bot = 0x7f020004;
			public const int ic_dumb = 0x7f020005;
			public const int ic_human = 0x7f020006;
			public const int ic_offline_bolt_white_24dp = 0x7f020007;
			public const int ic_person_white_24dp = 0x7f020008;
			public const int ic_phonelink_white_24dp = 0x7f020009;
			public const int ic_wifi = 0x7f02000a;
			public const int ic_window = 0x7f02000b;
			public const int progress_large_material = 0x7f02000c;
			public const int settings48 = 0x7f02000d;
		}

		public partial class Layout
		{
			public const int SettingsActivity = 0x7f030000;
		}

		public partial class Raw
		{
			public const int ButtonClick = 0x7f040000;
			public const int CardHandDeal2 = 0x7f040001;
			public const int CardOnBoard = 0x7f040002;
			public const int TrumpCard = 0x7f040003;
			public const int WrongCard = 0x7f040004;
			public const int disclaimer = 0x7f040005;
			public const int online_host_game = 0x7f040006;
			public const int online_join_game = 0x7f040007;
			public const int rules = 0x7f040008;
		}

		public partial class String
		{
			public const int AlertText = 0x7f050000;
			public const int BidHeader = 0x7f050001;
			public const int GameStatus_Score = 0x7f050002;
			public const int GameStatus_Trick = 0x7f050003;
			public const int ItsGameOver = 0x7f050004;
			public const int ItsRoundOver = 0x7f050005;
			public const int ItsTollerance = 0x7f050006;
			public const int ItsTrickOver = 0x7f050007;
			public const int Player = 0x7f050008;
			public const int PleaseWait = 0x7f050009;
			public const int Points = 0x7f05000a;
			public const int RoundNumberCards = 0x7f05000b;
			public const int ServerErrorText = 0x7f05000c;
			public const int SettingsText = 0x7f05000d;
			public const int Trump = 0x7f05000e;
			public const int Wins = 0x7f05000f;
			public const int abilitiy_to_play_the_game_online_is_aborted = 0x7f050010;
			public const int action_rules = 0x7f050011;
			public const int alert_all_leave = 0x7f050012;
			public const int app_name = 0x7f050013;
			public const int app_title = 0x7f050014;
			public const int confirm_agree_to_continue = 0x7f050015;
			public const int disclaimer = 0x7f050016;
			public const int final_scores = 0x7f050017;
			public const int game_length_normal = 0x7f050018;
			public const int game_length_short = 0x7f050019;
			public const int game_not_found_selection = 0x7f05001a;
			public const int general_continue = 0x7f05001b;
			public const int general_error_msg = 0x7f05001c;
			public const int general_resume = 0x7f05001d;
			public const int host_long_game = 0x7f05001e;
			public const int host_short_game = 0x7f05001f;
			public const int i_agree = 0x7f050020;
			public const int join_game = 0x7f050021;
			public const int join_game_code = 0x7f050022;
			public const int join_game_find = 0x7f050023;
			public const int join_game_none = 0x7f050024;
			public const int joined_online_dialog_general_error = 0x7f050025;
			public const int language_default = 0x7f050026;
			public const int language_english = 0x7f050027;
			public const int language_hebrew = 0x7f050028;
			public const int left_game_selection = 0x7f050029;
			public const int main_menu_language = 0x7f05002a;
			public const int main_menu_rules = 0x7f05002b;
			public const int main_menu_settings = 0x7f05002c;
			public const int main_menu_start_game = 0x7f05002d;
			public const int main_menu_start_game_messageBox = 0x7f05002e;
			public const int main_menu_start_online_game = 0x7f05002f;
			public const int menu_main_menu = 0x7f050030;
			public const int menu_scores = 0x7f050031;
			public const int new_game_dialog_computer = 0x7f050032;
			public const int new_game_dialog_no_trainer = 0x7f050033;
			public const int new_game_dialog_players_selected = 0x7f050034;
			public const int new_game_dialog_short_game = 0x7f050035;
			public const int new_game_dialog_start = 0x7f050036;
			public const int new_game_dialog_title = 0x7f050037;
			public const int new_game_dialog_trainer = 0x7f050038;
			public const int new_online_game_choose_computer = 0x7f050039;
			public const int no_information_selection = 0x7f05003a;
			public const int ok = 0x7f05003b;
			public const int online_dialog_creator = 0x7f05003c;
			public const int online_dialog_selectcount = 0x7f05003d;
			public const int online_dialog_start = 0x7f05003e;
			public const int online_dialog_status = 0x7f05003f;
			public const int online_dialog_title = 0x7f050040;
			public const int online_dialog_url_invitation = 0x7f050041;
			public const int online_new_or_join = 0x7f050042;
			public const int online_nickname_empty = 0x7f050043;
			public const int online_nickname_hint = 0x7f050044;
			public const int online_nickname_title = 0x7f050045;
			public const int online_show_help = 0x7f050046;
			public const int player_you = 0x7f050047;
			public const int please_wait_for_next_round_from_online = 0x7f050048;
			public const int settings_button_click_sound = 0x7f050049;
			public const int settings_card_dealing_sound = 0x7f05004a;
			public const int settings_card_on_board_sound = 0x7f05004b;
			public const int settings_two_rows = 0x7f05004c;
			public const int settings_wrong_card_sound = 0x7f05004d;
			public const int the_game_was_played_until_the_end = 0x7f05004e;
			public const int title_choose_bid = 0x7f05004f;
			public const int unable_to_create_online_game = 0x7f050050;
			public const int waiting_for_joinees = 0x7f050051;
			public const int waiting_for_player_0_s_bid_from_online = 0x7f050052;
			public const int waiting_for_selection = 0x7f050053;
		}
	}
}
