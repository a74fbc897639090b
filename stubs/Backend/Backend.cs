// Stands in for the game's own back-end functions (the HTTP functions FirebaseController calls at
// "https://game-functions.example/"): a plain server on loopback. Start() listens on a free port
// of 127.0.0.1 and sets WWW_HOST_MAP so the placeholder address reaches it; Stop() ends it.
// Contract and weekend-offer definitions, tournament leagues and rewards come from backend.json
// beside it; players' state (contracts, tournament, race records, gifts) lives in the Firebase
// stand-in's tree. Times come from Clock (a test may set it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Firebase.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class Backend
    {
        public const string PlaceholderUrl = "https://game-functions.example/";
        public static Func<DateTime> Clock = () => DateTime.UtcNow;
        public static string Url { get; private set; }

        static HttpListener listener;
        static JObject data;
        static readonly object gate = new object();
        static readonly System.Random random = new System.Random();

        public static void Start()
        {
            lock (gate)
            {
                if (listener != null)
                    return;
                string dir = Path.GetDirectoryName(typeof(Backend).Assembly.Location);
                data = JObject.Parse(File.ReadAllText(Path.Combine(dir, "Backend", "backend.json")));
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                listener = new HttpListener();
                listener.Prefixes.Add(Url);
                listener.Start();
                var l = listener;
                new Thread(() => serve(l)) { IsBackground = true, Name = "Backend stand-in" }.Start();
                setHostMap(PlaceholderUrl + "=" + Url);
            }
        }

        public static void Stop()
        {
            lock (gate)
            {
                if (listener == null)
                    return;
                listener.Close();
                listener = null;
                setHostMap(null);
            }
        }

        static void setHostMap(string entry)
        {
            var entries = (Environment.GetEnvironmentVariable("WWW_HOST_MAP") ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(e => !e.StartsWith(PlaceholderUrl + "=")).ToList();
            if (entry != null)
                entries.Add(entry);
            Environment.SetEnvironmentVariable("WWW_HOST_MAP", entries.Count > 0 ? string.Join(";", entries) : null);
        }

        static void serve(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                string body;
                try
                {
                    var args = new Dictionary<string, string>();
                    foreach (string key in context.Request.QueryString.AllKeys.Where(k => k != null))
                        args[key] = context.Request.QueryString[key];
                    if (context.Request.HasEntityBody)
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            foreach (var pair in reader.ReadToEnd().Split('&').Where(p => p.Length > 0))
                            {
                                int eq = pair.IndexOf('=');
                                string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                                args[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
                            }
                    lock (gate)
                        body = answer(context.Request.Url.AbsolutePath.Trim('/'), args);
                    if (body == null)
                    {
                        status = 404;
                        body = "{\"status\":\"not_found\"}";
                    }
                }
                catch (Exception e)
                {
                    status = 500;
                    body = JsonConvert.SerializeObject(new { status = "error", message = e.Message });
                }
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        static string arg(Dictionary<string, string> args, string name)
        {
            return args.TryGetValue(name, out string v) ? v ?? string.Empty : string.Empty;
        }

        static double number(Dictionary<string, string> args, string name)
        {
            double.TryParse(arg(args, name).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
            return v;
        }

        static string status(string s)
        {
            return JsonConvert.SerializeObject(new { status = s });
        }

        static string answer(string function, Dictionary<string, string> args)
        {
            DateTime now = Clock();
            long nowMs = (long)(now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            string playerId = arg(args, "playerId");
            switch (function)
            {
                case "getServerTime":
                    return JsonConvert.SerializeObject((nowMs / 1000).ToString(CultureInfo.InvariantCulture));
                case "getLocalData":
                    string uid = arg(args, "uid");
                    return uid.Length == 0 ? string.Empty : Firebase.Auth.FirebaseAuth.CustomTokenPrefix + uid;
                case "getWeekendOffer":
                    return weekendOffer(now);
                case "saveTrackRecord":
                    var record = JObject.Parse(arg(args, "mainJson"));
                    if (playerId.Length == 0)
                        playerId = (string)record["playerId"] ?? string.Empty;
                    if (playerId.Length == 0)
                        return status("error");
                    record["playerId"] = playerId;
                    DatabaseStore.Set("records/" + playerId, record);
                    return status("success");
                case "getTournamentRecord":
                    var others = (DatabaseStore.Get("records") as JObject)?.Properties().Where(p => p.Name != playerId).ToList();
                    return others == null || others.Count == 0 ? string.Empty : others[random.Next(others.Count)].Value.ToString(Formatting.None);
                case "getTournamentData":
                case "completeTournamentTrack":
                    return tournament(function == "completeTournamentTrack", playerId, args, nowMs / 1000);
                case "getTournamentLeaderboard":
                    return leaderboard(nowMs / 1000);
                case "getContractData":
                case "startContract":
                case "skipContract":
                case "switchContract":
                case "removeCompletedContracts":
                    return contracts(function, playerId, args, nowMs);
            }
            return null;
        }

        static string weekendOffer(DateTime now)
        {
            var offer = (JObject)data["weekendOffer"].DeepClone();
            int days = (int)(now.Date - new DateTime(1970, 1, 1)).TotalDays;
            offer["weekId"] = days / 7;
            bool weekend = now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday;
            DateTime end = now.Date.AddDays(now.DayOfWeek == DayOfWeek.Saturday ? 2 : 1);
            offer["remainingTime"] = weekend ? (end - now).TotalMilliseconds : 0;
            return offer.ToString(Formatting.None);
        }

        // Tournament: one week a season; score decides the league by data.tournament.leagueBorders.

        static JObject tour => (JObject)data["tournament"];

        static int season(long nowS) => (int)((nowS - (long)tour["firstSeasonStart"]) / 604800);

        static int league(int score)
        {
            var borders = tour["leagueBorders"].Values<int>().ToArray();
            int l = 1;
            while (l < 10 && score >= borders[l])
                l++;
            return l;
        }

        static string tournament(bool complete, string playerId, Dictionary<string, string> args, long nowS)
        {
            if (playerId.Length == 0)
                return status("not_logged_in");
            int current = season(nowS);
            var state = DatabaseStore.Get("tournament/" + playerId) as JObject;
            if (state != null && (int)state["season"] < current)
            {
                // The season is over: its league's rewards wait for the player as a server gift.
                int oldLeague = (int)state["league"];
                DatabaseStore.Set("usersDynamicData/" + playerId, new JObject
                {
                    ["id"] = ((int)state["season"] + 1) * 100 + oldLeague,
                    ["Rewards"] = tour["rewards"]["league" + oldLeague]
                });
                state = null;
            }
            state = state ?? new JObject { ["score"] = 0, ["league"] = 1, ["season"] = current };
            int added = 0;
            if (complete)
            {
                int before = (int)state["score"];
                int after = Math.Max(0, before + (arg(args, "winFlag") == "1" ? (int)tour["winScore"] : (int)tour["lossScore"]));
                added = after - before;
                state["score"] = after;
                state["league"] = league(after);
                state["name"] = arg(args, "playerName");
                state["carId"] = (int)number(args, "carId");
                state["carRating"] = number(args, "carStars");
            }
            DatabaseStore.Set("tournament/" + playerId, state);
            int score = (int)state["score"], l = (int)state["league"];
            var borders = tour["leagueBorders"].Values<int>().ToArray();
            return JsonConvert.SerializeObject(new
            {
                status = "success",
                score,
                bottomScoreBorder = borders[l - 1],
                topScoreBorder = borders[l],
                league = l,
                startTournamentTime = (long)tour["firstSeasonStart"] + current * 604800L,
                currentSeason = current,
                addedScore = added
            });
        }

        static string leaderboard(long nowS)
        {
            int current = season(nowS);
            var players = ((DatabaseStore.Get("tournament") as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                .Where(p => p.Value is JObject && (int)p.Value["season"] == current).ToList();
            var result = new JObject();
            var counters = new JObject();
            for (int l = 10; l >= 1; l--)
            {
                var rows = players.Where(p => (int)p.Value["league"] == l)
                    .OrderBy(p => (int)p.Value["score"]).ThenBy(p => p.Name, StringComparer.Ordinal)
                    .Select(p => new JObject
                    {
                        ["Username"] = p.Value["name"] ?? string.Empty,
                        ["Score"] = p.Value["score"],
                        ["CarId"] = p.Value["carId"] ?? 0,
                        ["CarRating"] = p.Value["carRating"] ?? 0,
                        ["playerId"] = p.Name
                    }).ToList();
                result["league" + l] = new JArray(rows.Skip(Math.Max(0, rows.Count - 100)));
                counters["l" + l] = players.Count(p => (int)p.Value["league"] >= l);
            }
            result["counters"] = counters;
            result["rewards"] = tour["rewards"];
            return result.ToString(Formatting.None);
        }

        // Contracts: a board of data.contracts.boardSize open contracts per player, drawn from
        // data.contracts.list by their conditions; a started contract is InProgress until its
        // TimeToComplete is up, then Completed, won with chance = cars' rating / TargetRating.

        static string contracts(string function, string playerId, Dictionary<string, string> args, long nowMs)
        {
            if (playerId.Length == 0)
                return null;
            string path = "contracts/" + playerId;
            var board = DatabaseStore.Get(path) as JObject ?? new JObject();
            var all = board.Properties().Select(p => (JObject)p.Value).ToList();
            foreach (var c in all)
            {
                string state = (string)c["_state"];
                if (state == "Available" && nowMs >= (long)c["_startTime"] + (long)c["ContractLifeTime"] * 1000)
                    board.Remove((string)c["_id"]);
                else if (state == "InProgress" && nowMs >= (long)c["_launchTime"] + (long)c["TimeToComplete"] * 1000)
                    finish(c);
            }
            Func<int, string, JObject> find = (id, state) => board.Properties().Select(p => (JObject)p.Value)
                .FirstOrDefault(c => (int)c["Id"] == id && (string)c["_state"] == state);
            int contractId = (int)number(args, "contractId");
            string answer = status("success");
            switch (function)
            {
                case "getContractData":
                    while (board.Properties().Count(p => (string)p.Value["_state"] != "Completed") < (int)data["contracts"]["boardSize"]
                        && draw(board, args, nowMs, -1) != null)
                    {
                    }
                    answer = new JObject
                    {
                        ["PriceToSwitch"] = data["contracts"]["priceToSwitch"],
                        ["NowTime"] = nowMs,
                        ["UserData"] = new JObject { ["Contracts"] = new JArray(board.Properties().Select(p => p.Value)) }
                    }.ToString(Formatting.None);
                    break;
                case "startContract":
                    var open = find(contractId, "Available");
                    var carsIds = JArray.Parse(arg(args, "carsIds"));
                    var ratings = JArray.Parse(arg(args, "carsRatings"));
                    var busy = board.Properties().Where(p => (string)p.Value["_state"] == "InProgress")
                        .SelectMany(p => p.Value["_carsIds"]?.Values<int>() ?? Enumerable.Empty<int>());
                    if (open == null || carsIds.Count != (int)open["CarsForContract"] || ratings.Count != carsIds.Count
                        || carsIds.Values<int>().Intersect(busy).Any())
                        return status("error");
                    open["_state"] = "InProgress";
                    open["_launchTime"] = nowMs;
                    open["_carsIds"] = carsIds;
                    open["_carsRatings"] = ratings;
                    break;
                case "skipContract":
                    var running = find(contractId, "InProgress");
                    if (running == null)
                        return status("error");
                    finish(running);
                    break;
                case "switchContract":
                    var old = find(contractId, "Available");
                    if (old == null)
                        return status("error");
                    var replacement = draw(board, args, nowMs, contractId);
                    if (replacement == null)
                        return status("error");
                    board.Remove((string)old["_id"]);
                    answer = new JObject { ["status"] = "success", ["newContract"] = replacement }.ToString(Formatting.None);
                    break;
                case "removeCompletedContracts":
                    var done = JArray.Parse(arg(args, "contractsIds")).Values<int>().Select(id => find(id, "Completed")).ToList();
                    if (done.Count == 0 || done.Any(c => c == null))
                        return status("error");
                    foreach (var c in done)
                        board.Remove((string)c["_id"]);
                    break;
            }
            DatabaseStore.Set(path, board);
            return answer;
        }

        static void finish(JObject contract)
        {
            double rating = contract["_carsRatings"]?.Values<double>().Sum() ?? 0;
            double target = (double)contract["TargetRating"];
            contract["_state"] = "Completed";
            contract["_won"] = target <= 0 || random.NextDouble() < rating / target ? 1 : 0;
        }

        /// <summary>Adds a new Available contract the player qualifies for and that is not on the board.</summary>
        static JObject draw(JObject board, Dictionary<string, string> args, long nowMs, int excludeId)
        {
            var onBoard = board.Properties().Select(p => (int)p.Value["Id"]).ToList();
            var choices = data["contracts"]["list"].Cast<JObject>().Where(d =>
                (int)d["Id"] != excludeId && !onBoard.Contains((int)d["Id"])
                && (int)d["ContractCondition"]["minLevel"] <= number(args, "playerLevel")
                && (double)d["ContractCondition"]["minBestCar"] <= number(args, "bestCarRating")
                && (int)d["ContractCondition"]["minCountCars"] <= number(args, "carsCount")).ToList();
            if (choices.Count == 0)
                return null;
            var contract = (JObject)choices[random.Next(choices.Count)].DeepClone();
            string id = "c" + nowMs + "_" + contract["Id"] + "_" + random.Next(1000000);
            contract["_id"] = id;
            contract["_state"] = "Available";
            contract["_startTime"] = nowMs;
            contract["_launchTime"] = 0;
            contract["_won"] = 0;
            board[id] = contract;
            return contract;
        }
    }
}
