/*
 * Runs the administrator settings exchange with the camera as background requests through
 * CameraRequest. Open obtains a session value, Get and Set send it with item names or name/value
 * pairs, Save commits, and Close ends the session. Each operation catches its own exception, turns
 * it into a Code with ToCode, then reports through request.Raise, so callers learn of failures
 * only through the events. The session field is shared by all requests: a successful Open sets it
 * and only a successful close clears it, so Get, Set and Save send a null session unless Open has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Selnevel.Common.NetWork.AdminSet
{
    /// <summary>
    /// カメラの設定項目(管理者用)の取得・登録
    /// Open で管理者の排他を確保し、Get/Set で項目を読み書きし、Save で確定し、Close で排他を解放する。
    /// 結果は作成したスレッドにイベントで通知する。
    /// </summary>
    public class AdminSetManager
    {
        #region 列挙型・デリゲート

        /// <summary>処理結果(同じ結果を表す名前は同じ値)</summary>
        public enum Code
        {
            /// <summary>
            /// Several names share one value, so converting a number back may give either name;
            /// compare codes by value, not by ToString.
            /// </summary>
            Normal = 200,
            SUCCESS = Normal,
            Unauthorized = 401,
            CONTROL_WRITE_AUTHORITY_LV = Unauthorized,
            InsufficientPrivilege = 403,
            CONTROL_WRITE_AUTHORITY = InsufficientPrivilege,
            NotFound = 404,
            HTTP_ERROR_NOT_FOUND = NotFound,
            Conflict = 409,
            HTTP_ERROR_CONFLICT = Conflict,
            ServerError = 500,
            CAMERA_DEVICE_ERROR = ServerError,
            ServiceNotFound = 501,
            ServiceUnavailable = 503,
            /// <summary>
            /// Values below 100 are local outcomes that ToCode derives from the exception, never
            /// from a camera status.
            /// </summary>
            CANCELED = 1,
            CONNECTION_ERROR = 2,
            TIMEOUT = 3,
            INVALID_RESPONSE = 4
        }

        /// <summary>Open/Save/Close の完了通知</summary>
        /// <param name="code">処理結果</param>
        public delegate void AdminTransactionCompletedDelegate(Code code);

        /// <summary>Get/Set の完了通知</summary>
        /// <param name="code">処理結果</param>
        /// <param name="items">要求した項目(要求した順)</param>
        /// <param name="values">項目の値(失敗した Get では null)</param>
        public delegate void AdminItemsCompletedDelegate(Code code, string[] items, string[] values);

        #endregion

        #region イベント

        /// <summary>Open の応答</summary>
        public event AdminTransactionCompletedDelegate OpenCompleted;

        /// <summary>Open がカメラに届かなかった(CONNECTION_ERROR, TIMEOUT, CANCELED)</summary>
        public event AdminTransactionCompletedDelegate OpenException;

        /// <summary>Get の完了</summary>
        public event AdminItemsCompletedDelegate GetCompleted;

        /// <summary>Set の完了</summary>
        public event AdminItemsCompletedDelegate SetCompleted;

        /// <summary>Save の完了</summary>
        public event AdminTransactionCompletedDelegate SaveCompleted;

        /// <summary>Close の完了</summary>
        public event AdminTransactionCompletedDelegate CloseCompleted;

        #endregion

        /// <summary>カメラへの要求</summary>
        private readonly CameraRequest request;

        /// <summary>確保した排他の識別子(未確保なら null)</summary>
        private string session;

        /// <summary>
        /// 接続先を指定して作成する
        /// </summary>
        /// <param name="connectData">接続先</param>
        public AdminSetManager(ConnectionData connectData)
        {
            this.request = new CameraRequest(connectData);
        }

        #region 処理

        /// <summary>
        /// 管理者の排他を確保する(他の端末が確保していれば Conflict)
        /// </summary>
        public void Open()
        {
            this.request.Run(() =>
            {
                Code code;
                try
                {
                    // Single throws when the reply has no session entry or more than one; ToCode
                    // reports this as INVALID_RESPONSE, and the previous session stays unchanged.
                    this.session = this.request.SendForValues("admin/open").Single(value => value.Key == "session").Value;
                    code = Code.Normal;
                }
                catch (Exception exception)
                {
                    code = ToCode(exception);
                    // Only failures to reach the camera go to OpenException; a camera answer such
                    // as 409 Conflict goes to OpenCompleted, the same event as a success.
                    if (code == Code.CONNECTION_ERROR || code == Code.TIMEOUT || code == Code.CANCELED)
                    {
                        this.request.Raise(() => this.OpenException?.Invoke(code));
                        return;
                    }
                }
                this.request.Raise(() => this.OpenCompleted?.Invoke(code));
            });
        }

        /// <summary>
        /// 項目の値を取得する
        /// </summary>
        /// <param name="items">項目</param>
        public void Get(string[] items)
        {
            this.request.Run(() =>
            {
                Code code = Code.Normal;
                string[] values = null;
                try
                {
                    // Items travel as one comma-joined value, e.g. ["a","b"] becomes "a,b";
                    // ToDictionary throws if the reply repeats a key.
                    Dictionary<string, string> answer = this.request.SendForValues("admin/get", "session", this.session, "items", string.Join(",", items))
                        .ToDictionary(value => value.Key, value => value.Value);
                    // Values are put back in the requested order; an item missing from the reply
                    // throws KeyNotFoundException, reported as INVALID_RESPONSE with values left
                    // null.
                    values = items.Select(item => answer[item]).ToArray();
                }
                catch (Exception exception)
                {
                    code = ToCode(exception);
                }
                this.request.Raise(() => this.GetCompleted?.Invoke(code, items, values));
            });
        }

        /// <summary>
        /// 項目の値を登録する(Save で確定する)
        /// </summary>
        /// <param name="items">項目</param>
        /// <param name="values">値</param>
        public void Set(string[] items, string[] values)
        {
            this.request.Run(() =>
            {
                Code code = Code.Normal;
                try
                {
                    // Parameters alternate name and value, starting with the session, e.g.
                    // session, s1, item1, v1.
                    List<string> parameters = new List<string> { "session", this.session };
                    for (int i = 0; i < items.Length; i++)
                    {
                        parameters.Add(items[i]);
                        // A null value is sent as an empty string; values must be at least as long
                        // as items, otherwise the index error surfaces as INVALID_RESPONSE.
                        parameters.Add(values[i] ?? string.Empty);
                    }
                    this.request.SendForValues("admin/set", parameters.ToArray());
                }
                catch (Exception exception)
                {
                    code = ToCode(exception);
                }
                // The caller's own arrays are passed back, not the sent list, so null values still
                // appear as null here.
                this.request.Raise(() => this.SetCompleted?.Invoke(code, items, values));
            });
        }

        /// <summary>
        /// 登録した値を確定する
        /// </summary>
        public void Save()
        {
            this.request.Run(() =>
            {
                Code code = this.Transact("admin/save");
                this.request.Raise(() => this.SaveCompleted?.Invoke(code));
            });
        }

        /// <summary>
        /// 排他を解放する(確保していなければ、他の端末の排他を解放する)
        /// </summary>
        public void Close()
        {
            this.request.Run(() =>
            {
                Code code = this.Transact("admin/close");
                this.request.Raise(() => this.CloseCompleted?.Invoke(code));
            });
        }

        /// <summary>
        /// 排他を解放する
        /// </summary>
        /// <param name="isWait">真なら確保した排他だけを解放して待ち、完了を通知しない(終了時)</param>
        public void Close(bool isWait)
        {
            // With isWait the close runs on the calling thread, its Code is discarded and no event
            // is raised; without a session nothing is sent.
            if (isWait)
            {
                if (this.session != null)
                {
                    this.Transact("admin/close");
                }
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// 値のない要求を送る
        /// </summary>
        private Code Transact(string path)
        {
            try
            {
                this.request.SendForValues(path, "session", this.session);
                // The session is cleared only after a close that did not throw, so a failed close
                // keeps it for a later Close(true).
                if (path == "admin/close")
                {
                    this.session = null;
                }
                return Code.Normal;
            }
            catch (Exception exception)
            {
                return ToCode(exception);
            }
        }

        #endregion

        #region 結果

        /// <summary>
        /// 例外を処理結果にする
        /// </summary>
        /// <param name="exception">例外</param>
        /// <returns>処理結果</returns>
        private static Code ToCode(Exception exception)
        {
            // Any exception that is not a WebException, such as a parsing or lookup error in the
            // callers, becomes INVALID_RESPONSE.
            WebException webException = exception as WebException;
            if (webException == null)
            {
                return Code.INVALID_RESPONSE;
            }
            HttpWebResponse response = webException.Response as HttpWebResponse;
            if (response != null)
            {
                // 200 の応答では Livescope-Status ヘッダが結果を表す。読んだ応答は閉じて接続を返す
                int status;
                // A status header that parses as an integer takes precedence over the HTTP status:
                // an HTTP 200 with header 409 gives Conflict, and without the header a 404 gives
                // NotFound.
                if (!int.TryParse(response.Headers["Livescope-Status"], out status))
                {
                    status = (int)response.StatusCode;
                }
                response.Close();
                // Numbers with no Code name, e.g. 502, become INVALID_RESPONSE.
                return Enum.IsDefined(typeof(Code), status) ? (Code)status : Code.INVALID_RESPONSE;
            }
            // Without any response only the transport status is left: a timeout gives TIMEOUT, a
            // cancellation gives CANCELED, and anything else gives CONNECTION_ERROR.
            switch (webException.Status)
            {
                case WebExceptionStatus.Timeout:
                    return Code.TIMEOUT;
                case WebExceptionStatus.RequestCanceled:
                    return Code.CANCELED;
                default:
                    return Code.CONNECTION_ERROR;
            }
        }

        #endregion
    }
}
