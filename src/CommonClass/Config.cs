using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace CommonClass
{
    /// <summary>
    /// Settings of the service: an environment variable of the key's name wins over
    /// appsettings.json beside the program.
    /// </summary>
    public static class Config
    {
        private static readonly IConfiguration ObjPriSettings = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), true)
            .Build();

        public static string Get(string key)
        {
            return Environment.GetEnvironmentVariable(key) ?? ObjPriSettings[key];
        }
    }
}
