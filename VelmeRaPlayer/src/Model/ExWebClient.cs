/*
 * Extends WebClient so that each request it builds carries a caller-chosen timeout in
 * milliseconds. The timeout is applied in GetWebRequest, which the client's download and upload
 * calls go through.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// WebClientのタイムアウト実装版
    /// </summary>
    [DesignerCategory("Code")]
    class ExWebClient : WebClient
    {
        /// <summary>
        /// タイムアウト
        /// </summary>
        private int _timeout;
        /// <summary>
        /// Timeout設定済みフラグ
        /// </summary>
        private bool setTimeout;

        /// <summary>
        /// タイムアウトプロパティ
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; setTimeout = true; }
        }

        /// <summary>
        /// WebRequestにタイムアウトを適用させる
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);
            // Applied only after Timeout has been set at least once, so an unset client keeps the
            // request's own default rather than a zero timeout.
            if (setTimeout) { wr.Timeout = Timeout; }
            return wr;
        }
    }
}
