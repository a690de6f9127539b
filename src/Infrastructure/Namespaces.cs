// Namespaces that some files import but that hold nothing.
namespace Com.Brimedor.Infrastructure.DAOs { }
namespace Com.Brimedor.Infrastructure.Settings { }
namespace Com.Brimedor.Services.Mails.Models { }
namespace Com.Brimedor.Helpers { }
namespace Com.Brimedor.Domains.Models.Users { }
namespace Com.Brimedor.Domains.Models.Request.User { }
namespace Com.Brimedor.Domains.Models.Response { }
namespace Com.Brimedor.Models.Pagination { }
