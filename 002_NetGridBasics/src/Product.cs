/*
 * Loads product records from an XML file embedded in the assembly and exposes each one as an
 * object with change notification. Price and Quantity are stored, while Total is computed from
 * them on every read. Because of this, the Price and Quantity setters announce a change under the
 * name "Total" through PropertyChanged, so a listener can refresh the computed value.
 * GetProductsFromXML builds every object through the eight-argument constructor and turns the
 * textual colour into an index from 1 to 5.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;

namespace NetGridBasics {
    //
    // Summary:
    //     Filling the rows data from xml file.
    public class Product : INotifyPropertyChanged {
        /// <summary>
        /// Manifest resource name. If no resource has this name, the stream is null and
        /// GetProductsFromXML returns an empty list instead of throwing.
        /// </summary>
        private const string dataXml = "NetGridBasics.Data.Data.xml";
  
        private DateTime _addedDate;
        private int _color;
        private int _id;
        private bool _isAvailable;
        private string name;
        private double _price;
        private int _quantity; 
        private int _rating;                             
                
        public Product() { }
        /// <summary>
        /// Values go through the property setters, but a new object has no PropertyChanged
        /// subscribers yet, so the "Total" notifications raised here reach nobody.
        /// </summary>
        public  Product(int id, string name, double price, int quantity,  DateTime date, bool isAvailable, int color,  int rating) {
            ID = id;
            Name = name;
            Price = price;
            Quantity = quantity;    
            AddedDate = date;
            IsAvailable = isAvailable;
            Color = color;
            Rating = rating;    
        }

        public int  ID {
            get { return _id; }
            set { _id = value; }
        }
        
        public string Name {
            get { return name; }
            set { name = value; }
        }

        public double Price {
            get { return _price; }
            // Announces "Total" rather than "Price", because Total is the value a change of price
            // makes stale.
            set { _price = value; NotifyUpdate("Total"); }
        }

        public int Quantity {
            get { return _quantity; }
            set { _quantity = value; NotifyUpdate("Total"); }
        }

        /// <summary>
        /// Has no backing field and no setter. For example, Price 2.5 and Quantity 4 read as 10.
        /// </summary>
        public double Total { 
            get { return Price * Quantity; }          
        }

        public DateTime AddedDate {
            get { return _addedDate; }
            set { _addedDate = value; }
        }

        public bool IsAvailable {
            get { return _isAvailable; }
            set { _isAvailable = value; }           
        }

        public int Color {
            get { return _color; }
            set { _color = value; }
        }

        public int Rating {
            get { return _rating; }
            set { _rating = value; }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public static IList<Product> GetProductsFromXML() {
            IList<Product> products = new List<Product>();

            using (System.IO.Stream streamXml = typeof(Product).Assembly.GetManifestResourceStream(dataXml)) {
                if (streamXml != null) {
                    XmlDocument document = new XmlDocument();
                    // A null resolver stops the load from fetching external DTDs or entities
                    // referenced by the XML.
                    document.XmlResolver = null;
                    document.Load(streamXml);
                    XmlNodeList nodeList = document.SelectNodes("Document/Products");
                    if (nodeList != null && nodeList.Count > 0) {
                        // Only the children of the first matching Products element are read. A
                        // missing attribute or an unparseable number or date throws, which aborts
                        // the whole load.
                        foreach (XmlNode node in nodeList[0]) {                            
                            int id = Int32.Parse(node.Attributes["ID"].Value, System.Globalization.CultureInfo.InvariantCulture);
                            string name = node.Attributes["Name"].Value;
                            double price = Double.Parse(node.Attributes["Price"].Value, System.Globalization.CultureInfo.InvariantCulture);
                            int quantity = Int32.Parse(node.Attributes["Quantity"].Value, System.Globalization.CultureInfo.InvariantCulture);
                            DateTime date = DateTime.Parse(node.Attributes["AddedDate"].Value, System.Globalization.CultureInfo.InvariantCulture);
                            // Only the integer 1 maps to true, and every other integer maps to
                            // false.
                            bool isAvailable = Int32.Parse(node.Attributes["IsAvailable"].Value, System.Globalization.CultureInfo.InvariantCulture) == 1;
                            int rating = Int32.Parse(node.Attributes["Rating"].Value, System.Globalization.CultureInfo.InvariantCulture);                       
                            string color = node.Attributes["Color"].Value;
                            int colorIndex = 0;

                            // The match is case-sensitive. Any unlisted colour keeps index 0,
                            // which BulletFormat shows as empty text.
                            switch (color) {
                                case "grey":
                                    colorIndex = 1;
                                    break;

                                case "green":
                                    colorIndex = 2;
                                    break;

                                case "blue":
                                    colorIndex = 3;
                                    break;

                                case "yellow":
                                    colorIndex = 4;
                                    break;

                                case "red":
                                    colorIndex = 5;
                                    break;
                            }
                                                      
                            products.Add(new Product(id, name, price, quantity, date, isAvailable, colorIndex, rating));
                        }
                    }
                }
            }
            return products;           
        } 
           
        /// <summary>
        /// Skips raising the event when no handler is attached, which avoids a null delegate call.
        /// </summary>
        private void NotifyUpdate(string fieldId) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(fieldId));
            }
        }  
   }
}
