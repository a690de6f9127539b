namespace Com.Brimedor.Repositories
{ }
