using System;
using Autofac;

namespace VALNEVIK.AccountRight.API.Example
{
    // The API service's part, and no more: a container with the adapter's module.
    public static class Program
    {
        public static int Main(string[] args)
        {
            var builder = new ContainerBuilder();
            using (builder.Build())
            {
                Console.Error.WriteLine("usage: example 1|2 <company file> <user> <password> <contract> [<id>|<query>]");
                return 2;
            }
        }
    }
}
