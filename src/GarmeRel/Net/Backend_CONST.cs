/*
 * Gathers network constants: a main and an alternative ping URL, plus timeouts for the ping
 * request and the internet check.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Garmerel.Net
{
    public static class Backend_CONST
    {
        public const string PING_URL_MAIN = "http://cdn7.gamecdn.example/ping.txt";
        public const string PING_URL_ALTERNATIVE = "http://cdn2.gamecdn.example/ping.txt";

        public const int PING_REQUEST_TIMEOUT = 2500;

        public const int INTERNET_CHECK_TIMEOUT = 5;
    }
}
