# Part of a stand-in for a real board (a device this machine lacks): plays the board's U-Boot console
# on a serial line, fetches files from the program's TFTP server and stores what is written to flash.
import os
import re
import select
import socket
import struct
import sys
import time
import zlib

TFTP_PORT = 69
TFTP_TIMEOUT = 5.0
PROMPT = b'uboot# '
BANNER = b'Hit any key to stop autoboot\r\n'
PAGE_SIZE = 1 << 20
BLOCK_SIZE = 512


class LineClosed(Exception):
    pass


def log(text):
    sys.stderr.write('uboot: ' + text + '\n')
    sys.stderr.flush()


def write_all(fd, data):
    view = memoryview(data)
    while view:
        try:
            count = os.write(fd, view)
        except BlockingIOError:
            select.select([], [fd], [], 1.0)
            continue
        except OSError as error:
            raise LineClosed(str(error))
        view = view[count:]


def parse_number(text):
    return int(text, 16)


class Memory:
    def __init__(self):
        self.pages = {}
        self.zero_page = bytes(PAGE_SIZE)

    def _spans(self, address, length):
        while length > 0:
            number, offset = divmod(address, PAGE_SIZE)
            size = min(length, PAGE_SIZE - offset)
            yield number, offset, size
            address += size
            length -= size

    def _page(self, number):
        page = self.pages.get(number)
        if page is None:
            page = self.pages[number] = bytearray(PAGE_SIZE)
        return page

    def fill(self, address, value, count):
        for number, offset, size in self._spans(address, count):
            self._page(number)[offset:offset + size] = bytes([value]) * size

    def write(self, address, data):
        done = 0
        for number, offset, size in self._spans(address, len(data)):
            self._page(number)[offset:offset + size] = data[done:done + size]
            done += size

    def chunks(self, address, length):
        for number, offset, size in self._spans(address, length):
            page = self.pages.get(number, self.zero_page)
            yield bytes(page[offset:offset + size])

    def read(self, address, length):
        return b''.join(self.chunks(address, length))


class TftpError(Exception):
    pass


def tftp_fetch(server, filename):
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    try:
        sock.bind(('', 0))
        request = struct.pack('!H', 1) + filename.encode('utf-8', 'replace') + b'\0octet\0'
        sock.sendto(request, (server, TFTP_PORT))
        data = bytearray()
        peer = None
        last_block = 0
        last_ack = None
        deadline = time.monotonic() + TFTP_TIMEOUT
        while True:
            left = deadline - time.monotonic()
            if left <= 0:
                raise TftpError('timeout waiting for block %d' % ((last_block + 1) & 0xFFFF))
            sock.settimeout(min(left, 1.0))
            try:
                packet, source = sock.recvfrom(4 + BLOCK_SIZE + 64)
            except socket.timeout:
                if last_ack is not None:
                    sock.sendto(last_ack, peer)
                continue
            if peer is None:
                peer = source
            elif source != peer:
                sock.sendto(struct.pack('!HH', 5, 5) + b'Unknown transfer ID\0', source)
                continue
            if len(packet) < 4:
                continue
            opcode, block = struct.unpack('!HH', packet[:4])
            if opcode == 5:
                message = packet[4:].split(b'\0')[0].decode('ascii', 'replace')
                raise TftpError("'%s' (%d)" % (message, block))
            if opcode != 3:
                continue
            if block == (last_block + 1) & 0xFFFF:
                data += packet[4:]
                last_block = block
                last_ack = struct.pack('!HH', 4, block)
                sock.sendto(last_ack, peer)
                deadline = time.monotonic() + TFTP_TIMEOUT
                if len(packet) - 4 < BLOCK_SIZE:
                    return bytes(data)
            elif last_ack is not None and block == last_block:
                sock.sendto(last_ack, peer)
    finally:
        sock.close()


class Board:
    def __init__(self, fd_out, store, fail):
        self.fd_out = fd_out
        self.store = store
        self.fail = ' '.join(fail.split())
        self.env = {}
        self.memory = Memory()
        self.count = 0
        for name in os.listdir(store):
            match = re.match(r'(\d{3,})-.*\.bin$', name)
            if match:
                self.count = max(self.count, int(match.group(1)))

    def reply(self, text=''):
        data = text.encode('utf-8') + b'\r\n' + PROMPT if text else PROMPT
        write_all(self.fd_out, data)

    def append(self, name, line):
        with open(os.path.join(self.store, name), 'a', encoding='utf-8') as file:
            file.write(line + '\n')

    def save(self, kind, place, data, line):
        self.count += 1
        name = '%03d-%s-%x.bin' % (self.count, kind, place)
        with open(os.path.join(self.store, name), 'wb') as file:
            file.write(data)
        self.append('writes.txt', name + ' ' + line)
        log('stored %d bytes as %s' % (len(data), name))

    def failing(self, line):
        return self.fail not in ('', 'autoboot') and line.startswith(self.fail)

    def command(self, line):
        """Runs one command line; returns True when the board resets."""
        self.append('commands.txt', line)
        words = line.split()
        name = words[0]
        failing = self.failing(' '.join(words))
        log('command %r%s' % (line, ' (made to fail)' if failing else ''))
        handler = {
            'setenv': self.do_setenv,
            'mw.b': self.do_mw_b,
            'tftpboot': self.do_tftpboot,
            'crc32': self.do_crc32,
            'sf': self.do_sf,
            'nand': self.do_nand,
            'mmc': self.do_mmc,
        }.get(name)
        if name == 'reset':
            if failing:
                self.reply('ERROR: reset failed')
                return False
            self.reply('resetting ...')
            return True
        if handler is None:
            self.reply("Unknown command '%s' - try 'help'" % name)
            return False
        try:
            self.reply(handler(words[1:], line, failing))
        except (ValueError, IndexError):
            self.reply('Usage: %s ... (bad arguments in %r)' % (name, line))
        return False

    def do_setenv(self, args, line, failing):
        if failing:
            return 'ERROR: setenv failed'
        if len(args) > 1:
            self.env[args[0]] = ' '.join(args[1:])
        else:
            self.env.pop(args[0], None)
        return ''

    def do_mw_b(self, args, line, failing):
        address = parse_number(args[0])
        value = parse_number(args[1]) & 0xFF
        count = parse_number(args[2]) if len(args) > 2 else 1
        if failing:
            return 'ERROR: mw.b failed'
        self.memory.fill(address, value, count)
        return ''

    def do_tftpboot(self, args, line, failing):
        address = parse_number(args[0])
        target = line.split(None, 2)[2]
        server, colon, filename = target.partition(':')
        if not colon:
            server, filename = self.env.get('serverip', ''), target
        if failing:
            return 'TFTP error: fail'
        log('fetching %r from %s:%d to 0x%x' % (filename, server, TFTP_PORT, address))
        try:
            data = tftp_fetch(server, filename)
        except (TftpError, OSError) as error:
            log('tftp failed: %s' % error)
            return 'TFTP error: %s\r\nNot retrying...' % error
        self.memory.write(address, data)
        log('fetched %d bytes' % len(data))
        return 'Bytes transferred = %d (%x hex)' % (len(data), len(data))

    def do_crc32(self, args, line, failing):
        address = parse_number(args[0])
        length = parse_number(args[1])
        crc = 0
        for chunk in self.memory.chunks(address, length):
            crc = zlib.crc32(chunk, crc)
        if failing:
            crc ^= 1
        end = address + max(length, 1) - 1
        return 'CRC32 for %08x ... %08x ==> %08x' % (address, end, crc)

    def do_sf(self, args, line, failing):
        action = args[0]
        if action == 'probe':
            if failing:
                return 'SF: Unsupported flash IDs: ERROR'
            return 'SF: Detected flash with page size 256 Bytes, total 16 MiB'
        if action == 'erase':
            offset, length = parse_number(args[1]), parse_number(args[2])
            return 'SF: %d bytes @ 0x%x Erased: %s' % (length, offset, 'ERROR' if failing else 'OK')
        if action == 'write':
            address, offset, length = [parse_number(arg) for arg in args[1:4]]
            if not failing:
                self.save('nor', offset, self.memory.read(address, length), line)
            return 'SF: %d bytes @ 0x%x Written: %s' % (length, offset, 'ERROR' if failing else 'OK')
        return "Unknown sf subcommand '%s'" % action

    def do_nand(self, args, line, failing):
        action = args[0]
        if action == 'device':
            return 'no devices available: ERROR' if failing else 'Device 0: nand0'
        if action == 'erase':
            offset, length = parse_number(args[1]), parse_number(args[2])
            head = 'NAND erase: device 0 offset 0x%x, size 0x%x\r\n' % (offset, length)
            if failing:
                return head + 'NAND erase failed at 0x%x: ERROR' % offset
            return head + 'Erasing at 0x%x -- 100%% complete.\r\nOK' % offset
        if action == 'write':
            address, offset, length = [parse_number(arg) for arg in args[1:4]]
            head = 'NAND write: device 0 offset 0x%x, size 0x%x\r\n' % (offset, length)
            if failing:
                return head + ' %d bytes written: ERROR' % length
            self.save('nand', offset, self.memory.read(address, length), line)
            return head + ' %d bytes written: OK' % length
        return "Unknown nand subcommand '%s'" % action

    def do_mmc(self, args, line, failing):
        action = args[0]
        if action == 'info':
            if failing:
                return 'MMC: no card present: ERROR'
            return '\r\n'.join([
                'Device: mmc@0',
                'Manufacturer ID: 15',
                'Name: 8GTF4',
                'Bus Speed: 52000000',
                'Rd Block Len: 512',
                'MMC version 5.1',
                'Capacity: 7.3 GiB',
                'Bus Width: 8-bit',
            ])
        if action == 'write':
            address, block, count = [parse_number(arg) for arg in args[1:4]]
            head = 'MMC write: dev # 0, block # %d, count %d ... ' % (block, count)
            if failing:
                return head + '0 blocks written: ERROR'
            self.save('emmc', block, self.memory.read(address, count * BLOCK_SIZE), line)
            return head + '%d blocks written: OK' % count
        return "Unknown mmc subcommand '%s'" % action


def read_some(fd):
    try:
        return os.read(fd, 4096)
    except BlockingIOError:
        return None
    except OSError:
        return b''


def run(fd_in, fd_out, store, fail):
    board = Board(fd_out, store, fail)
    silent = board.fail == 'autoboot'
    log('started (store %s, fail %r)' % (store, board.fail))
    autoboot = True
    next_banner = 0.0
    pending = b''
    try:
        while True:
            timeout = None
            if autoboot:
                now = time.monotonic()
                if now >= next_banner:
                    if not silent and select.select([], [fd_out], [], 0)[1]:
                        write_all(fd_out, BANNER)
                    next_banner = now + 1.0
                timeout = max(0.0, next_banner - now)
            if not select.select([fd_in], [], [], timeout)[0]:
                continue
            data = read_some(fd_in)
            if data is None:
                continue
            if not data:
                log('end of input')
                return
            if autoboot:
                log('autoboot stopped by key %r' % data[:1])
                autoboot = False
                data = data[1:]
                write_all(fd_out, b'\r\n' + PROMPT)
            pending += data
            while not autoboot:
                match = re.search(b'[\r\n]', pending)
                if match is None:
                    break
                line = pending[:match.start()].decode('utf-8', 'replace').strip()
                pending = pending[match.end():]
                if line and board.command(line):
                    pending = b''
                    autoboot = True
                    next_banner = time.monotonic() + 0.5
                    board = Board(fd_out, store, fail)
            if autoboot:
                while select.select([fd_in], [], [], max(0.0, next_banner - time.monotonic()))[0]:
                    if not read_some(fd_in):
                        break
    except LineClosed as error:
        log('serial line closed: %s' % error)
