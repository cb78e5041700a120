// Stand-in for a network receipt printer (a device). It listens on 127.0.0.1 and the port given on the
// command line, takes each connection as one print job, and writes the job's bytes (ESC/POS as the app
// sends them) to job-<n>.bin in the folder given on the command line.
// Start: dotnet run --project stubs/NetworkPrinter -- --port 9100 --folder printed
using System.Net;
using System.Net.Sockets;

string Arg(string name, string fallback)
{
	var i = Array.IndexOf(args, name);
	return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var folder = Path.GetFullPath(Arg("--folder", "printed"));
Directory.CreateDirectory(folder);
var listener = new TcpListener(IPAddress.Loopback, int.Parse(Arg("--port", "9100")));
listener.Start();
// One line when it is ready, with the port it took (port 0 picks a free one), for a caller that waits on it.
Console.WriteLine("NetworkPrinter listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
var jobs = 0;
while (true)
{
	var client = await listener.AcceptTcpClientAsync();
	var number = Interlocked.Increment(ref jobs);
	_ = Task.Run(async () =>
	{
		// A job ends when the app closes the connection; the file appears whole, under its final name.
		using (client)
		{
			var bytes = new MemoryStream();
			await client.GetStream().CopyToAsync(bytes);
			var path = Path.Combine(folder, "job-" + number + ".bin");
			File.WriteAllBytes(path + ".part", bytes.ToArray());
			File.Move(path + ".part", path);
			Console.WriteLine("job " + number + ": " + bytes.Length + " bytes");
		}
	});
}
