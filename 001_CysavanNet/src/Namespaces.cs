// Namespaces that files import with a using directive but that hold no type of their own.
namespace Cysavan.Net.AsyncLoading { }
namespace Cysavan.Net.ColumnFilters { }
namespace Cysavan.Net.Design { }
namespace Cysavan.Net.Internal.Infrastructure { }
namespace Cysavan.Net.Internal.PrivateContext { }
namespace Cysavan.Net.Styles { }
namespace Cysavan.Net.Ui.Binding { }
namespace Cysavan.Net.Ui.Internal { }
namespace Cysavan.Net.Ui.Items { }
namespace Cysavan.Net.Variant { }
