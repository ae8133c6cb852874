/*
 * Fetches a product list over HTTP and exposes two entries from it as bindable properties.
 * UpdateAsync reads the response as UTF-8 JSON, maps each entry to a BoardProduct and picks two of
 * them by exact name. It then posts both assignments to the SynchronizationContext captured in the
 * constructor, so PropertyChanged is raised on that context. The instance should therefore be
 * created on the thread whose context is meant to receive the notifications.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuateDex.Base.Core;

namespace DradeTra.Model.Entities
{
    internal sealed class BoardUpdateChecker : IBoardProductsCollection, INotifyPropertyChanged
    {
        public BoardProduct Suite
        {
            get => suite;
            // The setter is private, so the value changes only through the callback that
            // UpdateAsync posts.
            private set
            {
                suite = value;
                NotifyPropertyChanged(nameof(Suite));
            }
        }
        
        public BoardProduct Firmware
        {
            get => firmware;
            private set
            {
                firmware = value;
                NotifyPropertyChanged(nameof(Firmware));
            }
        }

        public BoardUpdateChecker() => syncContext = SynchronizationContext.Current;
        /// <summary>
        /// A non-success status throws BoardUpdateException, and errors from the request, the JSON
        /// parsing or the date parsing reach the caller.
        /// </summary>
        public async Task UpdateAsync()
        {
            using (var client = new HttpClient())
            {
                using (var result = await client.GetAsync(Package.UpdateAddress))
                {
                    if (result.IsSuccessStatusCode)
                    {
                        var contentBytes = await result.Content.ReadAsByteArrayAsync();
                        var json = Encoding.UTF8.GetString(contentBytes);
                        var parsed = json.FromJson<Response>();
                        
                        // Select is lazy, so each FirstOrDefault below runs the mapping and
                        // DateTime.Parse again; a name with no match leaves its property null.
                        var products = parsed.Products.Select(x =>
                            new BoardProduct(x.Name, x.Version, x.Link, DateTime.Parse(x.UpdatedAt)));
                        
                        var suite = products.FirstOrDefault(x => x.Name == suiteName);
                        var firmware = products.FirstOrDefault(x => x.Name == firmwareName);

                        // Both properties are assigned together on the captured context, after all
                        // network and parsing work has finished.
                        syncContext.Post(item =>
                        {
                            Suite = suite;
                            Firmware = firmware;
                        }, null);
                    }
                    else
                    {
                        throw new BoardUpdateException("Unable to request update");
                    }
                }
            }
        }
        
        private void NotifyPropertyChanged(string propertyName) => 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        
        /// <summary>
        /// Both names are compared with ==, so case and spacing must match exactly.
        /// </summary>
        private const string suiteName = "Ralberel Glove suite";
        private const string firmwareName = "RalberelGlove Firmware";
        
        private BoardProduct suite;
        private BoardProduct firmware;
        private readonly SynchronizationContext syncContext;

        /// <summary>
        /// FromJson maps the response onto this shape, and UpdatedAt stays a string until it is
        /// parsed above.
        /// </summary>
        private sealed class Response
        {
            public Product[] Products { get; set; }
            
            public sealed class Product
            {
                public string Name { get; set; }
                public string Version { get; set; }
                public string Link { get; set; }
                public string UpdatedAt { get; set; }    
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
