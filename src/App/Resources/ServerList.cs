/*
 * Keeps an ordered list of server endpoints, the primary first and then one per comma-separated
 * alternate, and chooses which one to try. GetNextServer picks the starting entry and resets the
 * failover state. GetAlternateServer then steps forward from that entry, wrapping around, and
 * sleeps after each full pass until the retries run out. GetLeastUsedServer instead spreads its
 * picks by a per-instance usage tally. Load balancing is switched off when no alternates are
 * given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace App.Resources;

internal class ServerList
{
   internal const string footprint = "$Revision$";

   private List<ServerDescriptor> descriptorList;

   /// <summary>
   /// Static, so the round-robin position is shared by every ServerList.
   /// </summary>
   private static int seed = 0;

   private int descriptorIndex;

   /// <summary>
   /// Calls since the last reset; when it equals the list size, a full pass is done.
   /// </summary>
   private int numAltServerRequests;

   private bool loadBalance = true;

   private int numListRetries = 0;

   private int connectionRetryCount = 0;

   private int connectionRetryDelay = 0;

   private int[] myUsageCounts;

   internal ServerList(string host, int port, string serverDataSource, string alternateServers, bool loadBalance, int connectionRetryCount, int connectionRetryDelay)
   {
      this.loadBalance = loadBalance;
      this.connectionRetryCount = connectionRetryCount;
      this.connectionRetryDelay = connectionRetryDelay;
      this.descriptorList = new List<ServerDescriptor>();
      this.descriptorList.Add(new ServerDescriptor(host, port, serverDataSource));
      int alternateCount = 0;
      string[] alternates;
      if (!string.IsNullOrEmpty(alternateServers))
      {
         alternates = alternateServers.Split(',');
         alternateCount = alternates.Length;
      }
      else
      {
         alternates = new string[0];
      }
      this.myUsageCounts = new int[alternates.Length + 1];
      for (int i = 1; i <= alternateCount; i++)
      {
         string altHost = host;
         int altPort = port;
         string altDataSource = serverDataSource;
         // Each alternate starts from the primary's values, so "host=a;port=1234" gives (a, 1234,
         // primary data source), and an empty entry copies the primary.
         string[] options = alternates[i - 1].Split(';');
         foreach (string option in options)
         {
            if (option.Trim().Length == 0)
            {
               continue;
            }
            string[] pair = option.Split('=');
            if (pair.Length >= 2)
            {
               // Keys are trimmed and lowercased, but a host= or data source= value is kept as
               // written, and text after a second '=' is dropped.
               string key = pair[0].Trim().ToLower(CultureInfo.InvariantCulture);
               if (key == "host")
               {
                  altHost = pair[1];
                  continue;
               }
               if (key == "port")
               {
                  altPort = ParsePort(pair[1], port);
                  continue;
               }
               if (!(key == "server"))
               {
                  if (key == "data source")
                  {
                     altDataSource = pair[1];
                  }
                  continue;
               }
               // server=b:99 sets host and port together; without a colon the option is ignored.
               string[] hostPort = pair[1].Split(':');
               if (hostPort.Length >= 2)
               {
                  altHost = hostPort[0].Trim().ToLower(CultureInfo.InvariantCulture);
                  altPort = ParsePort(hostPort[1], port);
               }
            }
         }
         this.descriptorList.Add(new ServerDescriptor(altHost, altPort, altDataSource));
      }
      if (alternateCount == 0)
      {
         this.loadBalance = false;
      }
   }

   /// <summary>
   /// With load balancing, a seed of 5 and three entries give index 2 and a seed of 6; the seed
   /// wraps to 0 at int.MaxValue, so the modulo stays non-negative.
   /// </summary>
   internal ServerDescriptor GetNextServer()
   {
      this.numAltServerRequests = 0;
      this.numListRetries = 0;
      if (this.descriptorList.Count > 1 && this.loadBalance)
      {
         this.descriptorIndex = ServerList.seed % this.descriptorList.Count;
         if (ServerList.seed == int.MaxValue)
         {
            ServerList.seed = 0;
         }
         else
         {
            ServerList.seed++;
         }
      }
      else
      {
         this.descriptorIndex = 0;
      }
      return this.descriptorList[this.descriptorIndex];
   }

   /// <summary>
   /// Picks at random among the lowest tallies: counts [2,1,1] tie at 1, pick 2 selects index 2,
   /// and the counts become [2,1,2]. Without load balancing it returns the primary and changes no
   /// tally.
   /// </summary>
   internal ServerDescriptor GetLeastUsedServer()
   {
      int index;
      int count = this.descriptorList.Count;
      if (!this.loadBalance)
      {
         index = 0;
      }
      else
      {
         Random random = new Random();
         int minUsage = int.MaxValue;
         for (index = 0; index < count; index++)
         {
            if (this.myUsageCounts[index] < minUsage)
            {
               minUsage = this.myUsageCounts[index];
            }
         }
         int candidates = 0;
         for (index = 0; index < count; index++)
         {
            if (this.myUsageCounts[index] == minUsage)
            {
               candidates++;
            }
         }
         int pick = random.Next(1, candidates + 1);
         int seen = 0;
         for (index = 0; index < count; index++)
         {
            if (this.myUsageCounts[index] == minUsage)
            {
               seen++;
               if (seen == pick)
               {
                  break;
               }
            }
         }
         this.myUsageCounts[index]++;
      }
      return this.descriptorList[index];
   }

   /// <summary>
   /// With three entries, a start at 0 and one retry, calls return 1, 2, then 0 after sleeping the
   /// delay in seconds, then 1, 2 and null. With one entry and no retries, the first call returns
   /// null.
   /// </summary>
   internal ServerDescriptor GetAlternateServer()
   {
      this.descriptorIndex++;
      this.numAltServerRequests++;
      if (this.descriptorIndex == this.descriptorList.Count)
      {
         this.descriptorIndex = 0;
      }
      if (this.numAltServerRequests == this.descriptorList.Count)
      {
         if (this.numListRetries < this.connectionRetryCount)
         {
            this.numListRetries++;
            this.numAltServerRequests = 0;
            Thread.Sleep(this.connectionRetryDelay * 1000);
         }
         else
         {
            return null;
         }
      }
      return this.descriptorList[this.descriptorIndex];
   }

   /// <summary>
   /// Null or non-numeric text gives the default; any parsed integer is returned as is.
   /// </summary>
   private static int ParsePort(string value, int defaultPort)
   {
      if (value == null)
      {
         return defaultPort;
      }
      if (!int.TryParse(value, out var result))
      {
         return defaultPort;
      }
      return result;
   }
}
