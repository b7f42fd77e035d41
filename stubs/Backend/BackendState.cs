// Stand-in for the game's PHP web backend and its database: the in-memory state of one backend instance (accounts,
// rooms, skins, subscriptions, gifts, messages, small stand-in data) and the pages' answers computed from it.
// The answer formats are the ones the game's scripts parse (CustomNetworkManager, PanelPlayer, PlayerLS, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Backend
{
    internal sealed class BackendState
    {
        // Stand-in data.
        public const int StartMoney = 100;
        public const int FloorTile = 1;          // a floor id of BuildRezhim.objects_for_build (GenerateRoomStructure uses 1..9)
        public const int GiftPrice = 10;
        public const int GiftCount = 6;          // gift ids 0..5: the index of the button in the gift shop panel
        public const int DefaultSkin = 1;        // worn and owned by every new account, for each type; not sold
        static readonly string[] SkinTypes = { "jackets", "trousers", "hats", "eyes", "hairs" };

        sealed class Skin
        {
            public int Id; public string Type; public int Price; public bool Sold;
        }

        sealed class Account
        {
            public string Nick, Password, Status = "", Country = "", Hobbies = "", LastSeen = "";
            public int RoomId, Money, TutorialStep;
            public DateTime? LastDaily;
            public int[] Wear = new int[SkinTypes.Length];          // in the order of SkinTypes
            public HashSet<Skin> Owned = new HashSet<Skin>();
            public HashSet<string> Podpiski = new HashSet<string>();  // nicks this account subscribes to
            public List<KeyValuePair<int, string>> Gifts = new List<KeyValuePair<int, string>>(); // gift id, from
        }

        sealed class Room
        {
            public string Pol = "", Blocks = "";
        }

        sealed class Sms
        {
            public string From, To, Text;
        }

        readonly Func<DateTime> clock;
        readonly List<Skin> skins = new List<Skin>();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, Account> byNick = new Dictionary<string, Account>(StringComparer.Ordinal);
        readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        readonly List<Sms> messages = new List<Sms>();
        readonly List<KeyValuePair<string, string>> quiz = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("Столица России", "Москва"),
            new KeyValuePair<string, string>("Сколько дней в неделе", "семь"),
            new KeyValuePair<string, string>("Самая большая планета Солнечной системы", "Юпитер"),
            new KeyValuePair<string, string>("Сколько ног у паука", "восемь"),
            new KeyValuePair<string, string>("Кто написал «Евгения Онегина»", "Пушкин"),
            new KeyValuePair<string, string>("Какое животное называют кораблём пустыни", "верблюд"),
        };
        readonly List<KeyValuePair<string, string>> words = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("cat", "кошка"),
            new KeyValuePair<string, string>("dog", "собака"),
            new KeyValuePair<string, string>("house", "дом"),
            new KeyValuePair<string, string>("apple", "яблоко"),
            new KeyValuePair<string, string>("book", "книга"),
            new KeyValuePair<string, string>("water", "вода"),
            new KeyValuePair<string, string>("friend", "друг"),
            new KeyValuePair<string, string>("sun", "солнце"),
        };
        int nextRoomId = 1, quizCounter, wordCounter;

        public BackendState(Func<DateTime> clock)
        {
            this.clock = clock;
            // Skin catalogue: the default skin 1 of each type, then three skins of each type for sale, ids unique
            // across types (buy_skin sends only the id): jackets 2-4, trousers 5-7, hats 8-10, eyes 11-13, hairs 14-16.
            int[] prices = { 20, 50, 150 };
            foreach (string type in SkinTypes) skins.Add(new Skin { Id = DefaultSkin, Type = type, Price = 0, Sold = false });
            int id = 2;
            foreach (string type in SkinTypes)
                foreach (int price in prices)
                    skins.Add(new Skin { Id = id++, Type = type, Price = price, Sold = true });
        }

        // ---------------- request.php ----------------
        public string Request(Form f)
        {
            if (f.Has("get_info_room")) return RoomInfo(f["get_info_room"]);
            if (f.Has("change_room_pol") || f.Has("change_room_blocks")) return SaveRoom(f["id_room"], f["change_room_pol"], f["change_room_blocks"]);
            if (f.Has("save_data_player")) return SaveSkinsWorn(f);
            if (f.Has("transfer_money")) return Transfer(f["sender_nickname"], f["receiver_nickname"], f["amount"]);
            if (f.Has("get_daily_reward")) return DailyReward(f["get_daily_reward"], f["plus_money"]);
            if (f.Has("nick") && (f.Has("plus_money") || f.Has("minus_money"))) return ChangeMoney(f);
            if (f.Has("ratingrich")) return RatingRich();
            if (f.Has("spisok_my_skins")) return MySkins(f["owner"], f["type"]);
            if (f.Has("spisok_shop_skins")) return ShopSkins(f["type"]);
            if (f.Has("buy_skin")) return BuySkin(f["id_skin"], f["nickname"]);
            if (f.Has("spisok_player")) return SpisokPlayer(f["spisok_player"], f["nickname"]);
            if (f.Has("nickname") && f.Has("password")) return SignIn(f["nickname"], f["password"]);
            return "0";
        }

        string SignIn(string nick, string password)
        {
            Account a = Find(nick);
            string code = "1";
            if (a == null)
            {
                // Characters the answers use as separators would break every list the player appears in.
                if (string.IsNullOrEmpty(nick) || nick.IndexOfAny(":,/&+=?".ToCharArray()) >= 0) return "0";
                a = new Account { Nick = nick, Password = password ?? "", Money = StartMoney, RoomId = nextRoomId++ };
                for (int i = 0; i < SkinTypes.Length; i++)
                {
                    a.Wear[i] = DefaultSkin;
                    a.Owned.Add(skins.First(s => !s.Sold && s.Type == SkinTypes[i]));
                }
                rooms[a.RoomId] = new Room { Pol = NewFloor() };
                accounts.Add(a);
                byNick[nick] = a;
                code = "2";
            }
            else if (a.Password != (password ?? "")) return "0";
            a.LastSeen = SeenText();
            int daily = DailyWaiting(a) ? 1 : 0;
            return string.Join(":", code, a.RoomId, a.Money, a.TutorialStep, daily, string.Join(":", a.Wear));
        }

        static string NewFloor()
        {
            List<string> tiles = new List<string>();
            for (int x = 0; x < 10; x++)
                for (int y = 0; y < 10; y++)
                    tiles.Add(x + ":" + y + ":" + FloorTile);
            return string.Join("/", tiles);
        }

        string RoomInfo(string id)
        {
            return int.TryParse(id, out int roomId) && rooms.TryGetValue(roomId, out Room room) ? room.Pol + "?" + room.Blocks : "0";
        }

        string SaveRoom(string id, string pol, string blocks)
        {
            if (!int.TryParse(id, out int roomId) || !rooms.TryGetValue(roomId, out Room room)) return "0";
            if (pol != null) room.Pol = pol;
            if (blocks != null) room.Blocks = blocks;
            return "1";
        }

        string SaveSkinsWorn(Form f)
        {
            Account a = Find(f["save_data_player"]);
            if (a == null) return "0";
            string[] fields = { "id_jacket", "id_trousers", "id_hats", "id_eyes", "id_hair" };
            for (int i = 0; i < fields.Length; i++)
                if (int.TryParse(f[fields[i]], out int id)) a.Wear[i] = id;
            a.LastSeen = SeenText();   // the game server saves the skins when the player leaves
            return "1";
        }

        string ChangeMoney(Form f)
        {
            Account a = Find(f["nickname"]);
            if (a == null) return "0";
            if (f.Has("plus_money"))
            {
                if (!int.TryParse(f["plus_money"], out int plus) || plus < 0) return "0";
                a.Money += plus;
            }
            else
            {
                if (!int.TryParse(f["minus_money"], out int minus) || minus < 0 || a.Money < minus) return "0";
                a.Money -= minus;
            }
            return "1:" + a.Nick + ":" + a.Money;
        }

        string Transfer(string senderNick, string receiverNick, string amountText)
        {
            Account sender = Find(senderNick), receiver = Find(receiverNick);
            if (sender == null || receiver == null || sender == receiver) return "0";
            if (!int.TryParse(amountText, out int amount) || amount <= 0 || sender.Money < amount) return "0";
            sender.Money -= amount;
            receiver.Money += amount;
            return string.Join(":", "1", sender.Nick, receiver.Nick, sender.Money, receiver.Money);
        }

        bool DailyWaiting(Account a) => a.LastDaily == null || a.LastDaily.Value.Date != clock().Date;

        string DailyReward(string nick, string plusText)
        {
            Account a = Find(nick);
            if (a == null || !DailyWaiting(a) || !int.TryParse(plusText, out int plus) || plus < 0) return "0";
            a.Money += plus;
            a.LastDaily = clock();
            return "1:" + a.Money;
        }

        string RatingRich()
        {
            return string.Join(",", accounts.OrderByDescending(a => a.Money).ThenBy(a => a.Nick, StringComparer.Ordinal)
                .Select(a => a.Nick + ":" + a.Money + ":" + Avatar(a)));
        }

        string MySkins(string owner, string type)
        {
            Account a = Find(owner);
            if (a == null || !SkinTypes.Contains(type)) return "0";
            return "1:" + string.Join("/", a.Owned.Where(s => s.Type == type).OrderBy(s => s.Id).Select(s => s.Id + "-" + s.Type));
        }

        string ShopSkins(string type)
        {
            if (!SkinTypes.Contains(type)) return "0";
            return "1:" + string.Join("/", skins.Where(s => s.Sold && s.Type == type).Select(s => s.Id + "-" + s.Type + "-" + s.Price));
        }

        string BuySkin(string idText, string nick)
        {
            Account a = Find(nick);
            Skin skin = int.TryParse(idText, out int id) ? skins.FirstOrDefault(s => s.Sold && s.Id == id) : null;
            if (a == null || skin == null || a.Owned.Contains(skin) || a.Money < skin.Price) return "0";
            a.Money -= skin.Price;
            a.Owned.Add(skin);
            return "1:" + a.Money;
        }

        string SpisokPlayer(string type, string nick)
        {
            Account a = Find(nick);
            if (a == null) return "0";
            IEnumerable<Account> list;
            if (type == "friends") list = Podpiski(a).Where(b => b.Podpiski.Contains(a.Nick));
            else if (type == "podpiski") list = Podpiski(a);
            else if (type == "podpischiki") list = Podpischiki(a);
            else return "0";
            List<string> items = list.Select(b => b.Nick + "&" + Avatar(b)).ToList();
            return items.Count == 0 ? "0" : "1:" + string.Join("+", items);
        }

        // ---------------- request_profile.php ----------------
        public string RequestProfile(Form f)
        {
            if (f.Has("interactive"))
            {
                Account from = Find(f["interactive_from_nickname"]), to = Find(f["interactive_to_nickname"]);
                if (from == null || to == null) return "0";
                if (from != to && !from.Podpiski.Remove(to.Nick)) from.Podpiski.Add(to.Nick);
                return Profile(to, from);
            }
            if (f.Has("save_profile"))
            {
                Account a = Find(f["nickname"]);
                if (a == null) return "0";
                if (f["new_status"] != null) a.Status = Clean(f["new_status"]);
                if (f["status_obuchenie"] == "1") a.TutorialStep = -1;
                if (!string.IsNullOrEmpty(f["new_country"])) a.Country = Clean(f["new_country"]);
                if (!string.IsNullOrEmpty(f["new_hobbies"])) a.Hobbies = Clean(f["new_hobbies"]);
                return Profile(a, a);
            }
            if (f.Has("info_profile"))
            {
                Account a = Find(f["info_profile"]);
                return a == null ? "0" : Profile(a, Find(f["my_nickname"]));
            }
            return "0";
        }

        // 1:friends:subscriptions:subscribers:subscribed:status:room_id:avatar:gifts:last_seen:country:hobbies
        string Profile(Account a, Account viewer)
        {
            int friends = Podpiski(a).Count(b => b.Podpiski.Contains(a.Nick));
            int subscribed = viewer != null && viewer.Podpiski.Contains(a.Nick) ? 1 : 0;
            return string.Join(":", "1", friends, Podpiski(a).Count(), Podpischiki(a).Count(), subscribed, a.Status,
                a.RoomId, Avatar(a), a.Gifts.Count, a.LastSeen, a.Country, a.Hobbies);
        }

        // ---------------- podarki.php ----------------
        public string Podarki(Form f)
        {
            if (f.Has("sendpodarok"))
            {
                Account from = Find(f["ot_kogo"]), to = Find(f["komu"]);
                if (from == null || to == null || from == to) return "0";
                if (!int.TryParse(f["id_podarka"], out int id) || id < 0 || id >= GiftCount) return "0";
                if (from.Money < GiftPrice) return "2";
                from.Money -= GiftPrice;
                to.Gifts.Add(new KeyValuePair<int, string>(id, from.Nick));
                return "1:" + from.Money;
            }
            if (f.Has("podarki"))
            {
                Account a = Find(f["podarki"]);
                if (a == null || a.Gifts.Count == 0) return "0";
                return "1:" + string.Join("/", Enumerable.Reverse(a.Gifts).Select(g => g.Key + "-" + g.Value));
            }
            return "0";
        }

        // ---------------- ls.php ----------------
        public string Ls(Form f)
        {
            if (f.Has("send_sms"))
            {
                Account sender = Find(f["sender"]), receiver = Find(f["receiver"]);
                string text = f["send_sms"];
                if (sender == null || receiver == null || sender == receiver || string.IsNullOrWhiteSpace(text)) return "";
                messages.Add(new Sms { From = sender.Nick, To = receiver.Nick, Text = text });
                return Conversation(sender.Nick, receiver.Nick);
            }
            if (f.Has("load_sms")) return Conversation(f["user1"], f["user2"]);
            if (f.Has("load_conversations"))
            {
                string user = f["user"];
                List<string> partners = new List<string>();
                for (int i = messages.Count - 1; i >= 0; i--)   // the latest conversation first
                {
                    Sms m = messages[i];
                    string partner = m.From == user ? m.To : m.To == user ? m.From : null;
                    if (partner != null && !partners.Contains(partner)) partners.Add(partner);
                }
                return string.Join(",", partners.Select(Find).Where(b => b != null).Select(b => b.Nick + ":" + Avatar(b)));
            }
            return "";
        }

        // Each message a line "sender - text", joined by ':' (PlayerLS splits on ':'), oldest first.
        string Conversation(string user1, string user2)
        {
            return string.Join(":", messages
                .Where(m => (m.From == user1 && m.To == user2) || (m.From == user2 && m.To == user1))
                .Select(m => m.From + " - " + m.Text));
        }

        // ---------------- findplayers.php ----------------
        public string FindPlayers(Form f)
        {
            string part = f["chast_nicka"], country = f["country"], hobby = f["hobbies"];
            IEnumerable<Account> found = accounts;
            if (!string.IsNullOrEmpty(part)) found = found.Where(a => a.Nick.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrEmpty(country)) found = found.Where(a => string.Equals(a.Country, country, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(hobby))
                found = found.Where(a => a.Hobbies.Split(',').Any(h => string.Equals(h.Trim(), hobby.Trim(), StringComparison.OrdinalIgnoreCase)));
            return string.Join(",", found.Select(a => a.Nick + ":" + Avatar(a)));
        }

        // ---------------- victorina2.php, english.php: question/answer/date ----------------
        public string Victorina(Form f)
        {
            KeyValuePair<string, string> q = quiz[quizCounter++ % quiz.Count];
            return q.Key + "/" + q.Value + "/" + Today();
        }

        public string English(Form f)
        {
            KeyValuePair<string, string> w = words[wordCounter++ % words.Count];
            return w.Key + "/" + w.Value + "/" + Today();
        }

        // ---------------- index.php ----------------
        public string DonatePage()
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Пополнение золота</title></head><body>"
                + "<h1>Пополнение золота</h1><p>Игроков: " + accounts.Count + ". Оплата в этой версии не подключена.</p>"
                + "</body></html>";
        }

        // ---------------- helpers ----------------
        Account Find(string nick) => nick != null && byNick.TryGetValue(nick, out Account a) ? a : null;

        IEnumerable<Account> Podpiski(Account a) => a.Podpiski.Select(Find).Where(b => b != null);

        IEnumerable<Account> Podpischiki(Account a) => accounts.Where(b => b.Podpiski.Contains(a.Nick));

        static string Avatar(Account a)
        {
            return string.Join("/", SkinTypes.Select((type, i) => type + "-" + a.Wear[i]));
        }

        string Today() => clock().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        // No ':' inside: the profile answer is split on ':' (PanelPlayer reads fields up to 11).
        string SeenText() => clock().ToString("dd.MM.yyyy в HH.mm", CultureInfo.InvariantCulture);

        static string Clean(string text) => text.Replace(":", "");
    }
}
