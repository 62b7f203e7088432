// Stands in for the bank server's Main controller: login with SMS code, first activation, logout,
// card pick-up branches.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class MainController
    {
        [Handler("Main", "authorizationApp", Sessionless = true)]
        static JObject AuthorizationApp(Request r)
        {
            var c = r.State.ClientByLogin(r["name"].Replace(" ", "").Replace("\u00A0", ""));
            if (c == null || c.isactivate == "1" || c.password != r["pass"])
                return J.Error("Неверный логин или пароль");
            if (c.statuscode != "1")
                return J.Error("access denied");
            var s = new Session { ticket = Guid.NewGuid().ToString("N"), clientid = c.id, state = "sms", timevalue = Guid.NewGuid().ToString("N") };
            r.State.Sessions.Add(s);
            r.IssueOtp("login", s.ticket, c.phone, c);
            r.Cookies["timevalue"] = s.timevalue;
            return J.Ok(new { id = s.ticket, clientid = c.id });
        }

        [Handler("Main", "sms_verification", Pending = true)]
        static JObject SmsVerification(Request r)
        {
            if (r.Session.state == "active")
                return J.Ok();
            if (!r.CheckOtp("login", r.Session.ticket, r["sms_code"]))
                return J.Error("Неверный код подтверждения");
            r.Session.state = "active";
            return J.Ok();
        }

        [Handler("Main", "getstartcode", Sessionless = true)]
        static JObject GetStartCode(Request r)
        {
            var c = r.State.ClientsByPhone(r["phone"]).FirstOrDefault(x => r["login"] == "" || string.Equals(x.login, r["login"], StringComparison.OrdinalIgnoreCase));
            if (c == null)
                return J.Error("Клиент с таким телефоном не найден");
            if (c.statuscode != "1")
                return J.Error("access denied");
            r.IssueOtp("activation", c.id, c.phone, c);
            return J.Ok();
        }

        [Handler("Main", "activationApp", Sessionless = true)]
        static JObject ActivationApp(Request r)
        {
            // A client without a login yet is found by the activation code sent to its phone.
            var c = r.State.ClientByLogin(r["name"].Replace(" ", ""))
                ?? r.State.ClientById(r.State.Otps.FirstOrDefault(o => o.purpose == "activation" && o.code == r["code"].Trim())?.reference);
            string nick = r["nick"].Replace(" ", "");
            if (c == null)
                return J.Error("Неверный код активации");
            if (r["pass1"] == "" || r["pass1"] != r["pass2"])
                return J.Error("Пароли не совпадают");
            if (nick != "" && r.State.ClientByLogin(nick) != null && r.State.ClientByLogin(nick) != c)
                return J.Error("Такой логин уже занят");
            if (!r.CheckOtp("activation", c.id, r["code"]))
                return J.Error("Неверный код активации");
            if (nick != "")
                c.login = nick;
            c.password = r["pass1"];
            c.isactivate = "0";
            return J.Ok();
        }

        [Handler("Main", "logout", Pending = true)]
        static JObject Logout(Request r)
        {
            r.State.Sessions.Remove(r.Session);
            r.State.Otps.RemoveAll(o => o.purpose == "login" && o.reference == r.Session.ticket);
            return J.Ok();
        }

        [Handler("Main", "getDivisions")]
        static JObject GetDivisions(Request r) => J.Ok(new { divisions = r.State.Divisions });
    }
}
