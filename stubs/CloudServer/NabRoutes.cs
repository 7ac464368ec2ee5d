// Stand-in for the account service: account tokens and properties, plans and usage (purchases answer unpaid),
// members and invitations, nickname, captured contact e-mail and user preferences.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Welletec.Stubs.CloudServer
{
    public static class NabRoutes
    {
        public record PlanRequest(string PlanCode, bool IsManageAction);
        public record InviteRequest(string AccountType, string UserId, string DisplayName);
        public record NicknameRequest(string AccountType, string UserId, string Nickname);
        public record EmailRequest(string Email);

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static void Map(WebApplication app)
        {
            app.MapGet("/nab/tokens", (HttpRequest r, ServerState s) => With(r, s, a => Results.Json(new
            {
                isSuccessful = true,
                nabToken = s.IssueToken("nab", a.UserId),
                dvToken = Auth.Token(r),
                refreshToken = s.IssueToken("rt", a.UserId),
                locationUri = CloudServerApp.BaseUrl(r)
            })));

            app.MapGet("/nab/account/properties", (HttpRequest r, ServerState s) => With(r, s, a => Results.Json(new
            {
                isSuccessful = true,
                betaFeature = string.Join(", ", a.BetaFeatures),
                apmAuthToken = "apm-intake"
            })));

            app.MapDelete("/nab/account", (HttpRequest r, ServerState s) => With(r, s, a =>
            {
                s.Accounts.Remove(a.UserId);
                return Results.Ok(new { isSuccessful = true });
            }));

            app.MapGet("/nab/plans", (HttpRequest r, ServerState s) => With(r, s, a => Results.Json(AccountResponse(s, a))));

            app.MapGet("/nab/plans/archived", (HttpRequest r, ServerState s) => With(r, s, a => Results.Json(a.ArchivedUsage is long usage
                ? new { status = Status(true, "0", "Archived account"), dvUsage = usage }
                : new { status = Status(false, "404", "No archived account"), dvUsage = 0L })));

            app.MapPost("/nab/plans", (PlanRequest body, HttpRequest r, ServerState s) => With(r, s, a => ChangePlan(s, a, body.PlanCode)));
            app.MapPut("/nab/plans", (PlanRequest body, HttpRequest r, ServerState s) => With(r, s, a => ChangePlan(s, a, body.PlanCode)));

            app.MapGet("/nab/invites", (HttpRequest r, ServerState s) => With(r, s, a => Results.Json(UsersInfo(a))));

            app.MapGet("/nab/invites/wireless-members", (HttpRequest r, ServerState s) => With(r, s, a =>
                Results.Json(a.WirelessLines.Select(m => UserJson(m, 0, 0)).ToList())));

            app.MapPost("/nab/invites", (InviteRequest body, HttpRequest r, ServerState s) => With(r, s, a =>
            {
                if (string.IsNullOrWhiteSpace(body.UserId) || string.Equals(body.UserId, a.UserId, StringComparison.OrdinalIgnoreCase))
                {
                    return CloudServerApp.Error(400, 3001, "Invalid invitee");
                }

                if (!s.FindPlan(a.PlanCode).AllowsMembers)
                {
                    return CloudServerApp.Error(403, 3002, "The plan does not allow members");
                }

                if (a.Members.Any(m => string.Equals(m.UserId, body.UserId, StringComparison.OrdinalIgnoreCase)))
                {
                    return CloudServerApp.Error(409, 3003, "Already a member or invited");
                }

                if (a.Members.Count + 1 >= ServerState.MaxMembers)
                {
                    return CloudServerApp.Error(403, 3004, "No seats left");
                }

                var isWireless = string.Equals(body.AccountType, "Barnum", StringComparison.OrdinalIgnoreCase);
                a.WirelessLines.RemoveAll(m => string.Equals(m.UserId, body.UserId, StringComparison.OrdinalIgnoreCase));
                a.Members.Add(new MemberEntry
                {
                    UserId = body.UserId,
                    AccountType = body.AccountType ?? "Dalradex",
                    DisplayName = body.DisplayName,
                    InviteStatus = isWireless ? "Accepted" : "Invited"
                });
                return Results.Ok(new { isSuccessful = true });
            }));

            app.MapPost("/nab/invites/{userId}/resend", (string userId, HttpRequest r, ServerState s) => With(r, s, a =>
            {
                var invite = FindMember(a, userId, "Invited");
                if (invite == null)
                {
                    return CloudServerApp.Error(404, 3005, "No such invitation");
                }

                return Results.Ok(new { isSuccessful = true });
            }));

            app.MapDelete("/nab/invites/{userId}", (string userId, HttpRequest r, ServerState s) => With(r, s, a =>
                a.Members.Remove(FindMember(a, userId, "Invited")) ? Results.Ok(new { isSuccessful = true }) : CloudServerApp.Error(404, 3005, "No such invitation")));

            app.MapDelete("/nab/members/{userId}", (string userId, HttpRequest r, ServerState s) => With(r, s, a =>
            {
                var member = FindMember(a, userId, "Accepted");
                if (member == null)
                {
                    return CloudServerApp.Error(404, 3006, "No such member");
                }

                a.Members.Remove(member);
                if (member.AccountType == "Barnum")
                {
                    member.InviteStatus = null;
                    a.WirelessLines.Add(member);
                }

                return Results.Ok(new { isSuccessful = true });
            }));

            app.MapGet("/nab/nickname", (HttpRequest r, ServerState s) => With(r, s, a => Results.Json(new { nickname = a.Nickname })));

            app.MapPut("/nab/nickname", (NicknameRequest body, HttpRequest r, ServerState s) => With(r, s, a =>
            {
                if (string.IsNullOrWhiteSpace(body.Nickname))
                {
                    return CloudServerApp.Error(400, 3007, "Empty nickname");
                }

                a.Nickname = body.Nickname.Trim();
                return Results.Ok(new { isSuccessful = true });
            }));

            app.MapPost("/nab/email/validate", (EmailRequest body, HttpRequest r, ServerState s) => With(r, s, a =>
            {
                if (string.IsNullOrWhiteSpace(body.Email) || !EmailPattern.IsMatch(body.Email))
                {
                    return CloudServerApp.Error(400, 3008, "Malformed e-mail");
                }

                if (s.Accounts.Values.Any(o => o != a && string.Equals(o.Email, body.Email, StringComparison.OrdinalIgnoreCase)))
                {
                    return Results.Json(new { result = "EmailExists" });
                }

                a.Email = body.Email;
                return Results.Json(new { result = "Success" });
            }));

            app.MapGet("/nab/preferences", (HttpRequest r, ServerState s) => With(r, s, a => Results.Content(a.PreferencesJson, "application/json")));

            app.MapPut("/nab/preferences", (JsonObject body, HttpRequest r, ServerState s) => With(r, s, a =>
            {
                a.PreferencesJson = body.ToJsonString();
                return Results.Content(a.PreferencesJson, "application/json");
            }));
        }

        /// <summary>
        /// Runs <paramref name="handle"/> for the request's account under the state lock; 401 without a known token,
        /// 404 with JSON code 1008 when the token's account no longer exists.
        /// </summary>
        public static IResult With(HttpRequest request, ServerState state, Func<Account, IResult> handle)
        {
            lock (state.Sync)
            {
                var token = Auth.Token(request);
                if (token == null || !state.TokenOwners.TryGetValue(token, out var userId))
                {
                    return Auth.Unauthorized();
                }

                return state.Accounts.TryGetValue(userId, out var account)
                    ? handle(account)
                    : CloudServerApp.Error(404, 1008, "Account not found");
            }
        }

        private static MemberEntry FindMember(Account account, string userId, string status) =>
            account.Members.FirstOrDefault(m => string.Equals(m.UserId, userId, StringComparison.OrdinalIgnoreCase) && m.InviteStatus == status);

        private static object Status(bool ok, string code, string message) => new { isSuccessful = ok, code, message };

        /// <summary>Free plans are set at once; a plan that costs money needs a payment this stand-in never takes: 402.</summary>
        private static IResult ChangePlan(ServerState state, Account account, string planCode)
        {
            var plan = state.FindPlan(planCode);
            if (plan == null)
            {
                return CloudServerApp.Error(404, 4004, "Unknown plan");
            }

            if (plan.MonthlyPrice > 0)
            {
                return Results.Json(new { isSuccessful = false, code = "4020", message = "Payment required" }, statusCode: 402);
            }

            var previous = state.FindPlan(account.PlanCode);
            if (previous != null && previous.StorageBytes > 0 && plan.StorageBytes == 0)
            {
                account.ArchivedUsage = account.Usage;
            }

            account.PlanCode = plan.Code;
            return Results.Json(Status(true, "0", "Plan set"));
        }

        /// <summary>A plan in the shape the client's plan model reads: code, quota in megabytes, charge and name/value texts.</summary>
        private static object Feature(Plan plan) => new
        {
            featureCode = plan.Code,
            quota = (plan.StorageBytes == long.MaxValue ? 0 : plan.StorageBytes / (1024 * 1024)).ToString(),
            charge = plan.MonthlyPrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
            rank = (int)Math.Min(plan.StorageBytes / (1024 * 1024 * 1024), int.MaxValue),
            featureAttribute = new[]
            {
                new { name = "uiname", value = plan.Name },
                new { name = "uidescription", value = $"{plan.Name} of cloud storage" },
                new { name = "shareable", value = plan.AllowsMembers ? "true" : "false" },
                new { name = "contactsonly", value = plan.StorageBytes == 0 ? "true" : "false" }
            },
            planTypeAttributes = new
            {
                isLegacy = false, isVDrive = plan.StorageBytes > 0, isUnlimited = plan.StorageBytes == long.MaxValue, isDefault = plan.Code == "CLOUD_500GB",
                isPersonal = plan.StorageBytes > 0, isOtt = false, isIndividualDV = false, isPaid = plan.MonthlyPrice > 0
            }
        };

        private static object AccountResponse(ServerState state, Account account)
        {
            var current = state.FindPlan(account.PlanCode);
            return new
            {
                status = Status(true, "0", "OK"),
                email = account.Email,
                featureCode = account.PlanCode,
                isMember = false,
                isProvisioningRequired = false,
                isManageMembersEnabled = current?.AllowsMembers == true,
                dvUsage = account.Usage,
                plans = new
                {
                    availablePlans = state.Plans.Select(Feature).ToList(),
                    currentPlan = current == null ? null : Feature(current),
                    footer = new { title = "Prices per month" }
                }
            };
        }

        private static object UserJson(MemberEntry m, int memberType, double usage) => new
        {
            userId = m.UserId,
            accountType = m.AccountType,
            attributes = new { displayName = m.DisplayName, displayNameAlias = m.DisplayName ?? m.UserId },
            inviteStatus = m.InviteStatus ?? "Accepted",
            memberType,
            usage
        };

        private static object UsersInfo(Account account)
        {
            var ownerUsage = (double)account.Usage;
            var owner = UserJson(new MemberEntry { UserId = account.UserId, AccountType = "Dalradex", DisplayName = account.Nickname, InviteStatus = "Accepted" }, 1, ownerUsage);
            var accepted = account.Members.Where(m => m.InviteStatus == "Accepted").Select(m => UserJson(m, 0, 0)).ToList();
            accepted.Insert(0, owner);
            return new
            {
                owner,
                currentUser = owner,
                isOwner = true,
                acceptedMembers = accepted,
                invitedMembers = account.Members.Where(m => m.InviteStatus == "Invited").Select(m => UserJson(m, 0, 0)).ToList(),
                usages = accepted.Select((_, i) => i == 0 ? ownerUsage : 0d).ToList(),
                usageByOthers = 0d
            };
        }
    }
}
