// Stands in for the bank server's calls behind the app's settings page: the login data, login
// change (which resets the password: the client sets a new one by activation), password change
// confirmed by an SMS code, access from many devices (ClientManyDevices)
// and the client's feedback note.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    static partial class ClientController
    {
        [Handler("Client", "getClientIdData")]
        static JObject GetClientIdData(Request r) => J.Ok(new { phone = r.Client.phone, username = r.Client.login, newusername = "" });

        [Handler("Client", "changeClientLoginIdData")]
        static JObject ChangeClientLoginIdData(Request r)
        {
            var c = r.Client;
            string nick = r["newusername"].Replace(" ", "").Trim();
            if (c.demo == "1")
                return J.Error("В демо-режиме недоступно");
            if (!string.Equals(r["username"].Trim(), c.login, StringComparison.OrdinalIgnoreCase))
                return J.Error("Неверный текущий логин");
            if (nick == "")
                return J.Error("Введите новый логин");
            var other = r.State.ClientByLogin(nick);
            if (other != null && other != c)
                return J.Error("Такой логин уже занят");
            // The app warns that the password is reset: the next login goes through activation (getstartcode + activationApp).
            c.login = nick;
            c.password = "";
            c.isactivate = "1";
            return J.Ok();
        }

        [Handler("Client", "changeClientPass")]
        static JObject ChangeClientPass(Request r)
        {
            var c = r.Client;
            if (c.demo == "1")
                return J.Error("В демо-режиме недоступно");
            if (r["oldpass"] != c.password)
                return J.Error("Неверный текущий пароль");
            if (r["pass1"] == "" || r["pass1"] != r["pass2"])
                return J.Error("Пароли не совпадают");
            if (r["pass1"] == c.password)
                return J.Error("Новый пароль совпадает с текущим");
            c.newpassword = r["pass1"];
            r.IssueOtp("password", c.id, c.phone, c);
            return J.Ok();
        }

        [Handler("Client", "approveClientPass")]
        static JObject ApproveClientPass(Request r)
        {
            var c = r.Client;
            if (c.newpassword == "" || !r.CheckOtp("password", c.id, r["otp"]))
                return J.Error("Неверный код подтверждения");
            c.password = c.newpassword;
            c.newpassword = "";
            return J.Ok();
        }

        [Handler("Client", "addInfoClientNotify", Sessionless = true)]
        static JObject AddInfoClientNotify(Request r)
        {
            if (r["content"].Trim() == "")
                return J.Error("Введите текст отзыва");
            r.State.Notifies.Add(new Notify { idclient = r["idclient"], respect = r["respect"], usermail = r["usermail"], phone = r["phone"], username = r["username"], content = r["content"].Trim(), date = J.Today, time = J.Now });
            return J.Ok();
        }
    }

    static partial class ClientManyDevicesController
    {
        [Handler("ClientManyDevices", "setManyDevices")]
        static JObject SetManyDevices(Request r)
        {
            if (r["ismanydevices"] != "0" && r["ismanydevices"] != "1")
                return J.Error("Неверное значение");
            r.Client.ismanydevices = r["ismanydevices"];
            return J.Ok();
        }
    }
}
