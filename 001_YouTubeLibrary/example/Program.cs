/*
 * Runs one sign-in and upload from the console. It prints the OAuth address, reads back the
 * address the browser returned to, and hands its query part to AuthenticateUser. Once signed in,
 * it shows the account and the categories, then starts an upload that runs in the background and
 * reports through the two handlers. The main thread blocks on a ManualResetEvent until the
 * completion handler sets it, so both handlers must be assigned before UploadVideo is called. Exit
 * code 2 means too few arguments, and 1 means a failed sign-in.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace YouTubeLibrary.Example
{
    /// <summary>
    ///     Signs in, lists the categories, uploads one video and prints its addresses.
    ///     Arguments: video file, title, category term, privacy (Public, Private, Unlisted), content type.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: YouTubeExample.exe FILE TITLE CATEGORY PRIVACY CONTENT-TYPE");
                return 2;
            }

            YouTubeLib lib = new YouTubeLib("YouTubeExample", "example-developer-key", "example-client-id", "example-client-secret");
            Console.WriteLine("Sign in at: " + lib.GetOAuthUrl("http://localhost/callback"));
            Console.WriteLine("Paste the address the browser came back to:");
            string callback = Console.ReadLine() ?? String.Empty;
            int query = callback.IndexOf('?');
            if (!lib.AuthenticateUser(query < 0 ? callback : callback.Substring(query)))
            {
                Console.WriteLine("Sign-in failed.");
                return 1;
            }

            Console.WriteLine("Account: " + lib.GetUserName());
            Console.WriteLine("Unlinked account: " + lib.IsUnlinkedAccount());
            foreach (KeyValuePair<string, string> category in YouTubeLib.GetCategories())
            {
                Console.WriteLine("Category: {0} ({1})", category.Key, category.Value);
            }

            ManualResetEvent done = new ManualResetEvent(false);
            // The handler receives a fraction, so 0.5 prints as "Uploaded 50%".
            lib.UploadProgressHandler = progress => Console.WriteLine("Uploaded {0:0}%", progress * 100);
            lib.UploadCompletedHandler = (sender, error, wasCancelled) =>
            {
                if (wasCancelled)
                {
                    Console.WriteLine("Upload cancelled.");
                }
                else if (error != null)
                {
                    Console.WriteLine("Upload failed: " + error.Message);
                }
                else
                {
                    Console.WriteLine("Video id: " + sender.GetVideoId());
                    Console.WriteLine("Address: " + sender.GetUploadUrl(false, false, false, false));
                    Console.WriteLine("Full window, HD, autoplay, loop: " + sender.GetUploadUrl(true, true, true, true));
                    Console.WriteLine("Embed code: " + sender.GetEmbedCode(true, false, false));
                }
                // This is reached in every branch; without it, WaitOne below would block forever.
                done.Set();
            };
            // Enum.Parse ignores case here, so "unlisted" works; an unknown name throws before
            // UploadVideo is even called.
            lib.UploadVideo(args[0], args[1], args[2], (Privacy)Enum.Parse(typeof(Privacy), args[3], true), args[4]);
            done.WaitOne();

            lib.ClearAuthentication();
            Console.WriteLine("Signed out: " + !lib.IsAuthenticated);
            return 0;
        }
    }
}
